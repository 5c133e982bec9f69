/*
 * User entity with a main agency and per-agency links carrying the enabled flag and service. It
 * also lists the tableaux de bord the user manages.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Nabu.Data.Models;

namespace Dravotra.Utilisateurs.Models.Entities;

public class User : Entity
{
    public string Identifiant { get; set; } = "";
    public string Nom { get; set; } = "";
    public string Prenom { get; set; } = "";
    public string IdAgencePrincipale { get; set; } = "";
    public string? EntrepriseExtId { get; set; }
    public bool AllowPhoneEdit { get; set; }
    public string? PhoneNumber { get; set; }
    public DateTime Update { get; set; }

    /// <summary>
    /// ForeignKey names UserAgenceLink's IdUser as the key that fills this collection.
    /// </summary>
    [ForeignKey(nameof(UserAgenceLink.IdUser))]
    public List<UserAgenceLink> UserAgenceLinks { get; set; } = [];

    /// <summary>Tableaux de bord dont l'utilisateur est le manager.</summary>
    public List<TableauDeBord> TableauDeBords { get; set; } = [];

    /// <summary>
    /// Nom comes first: Nom "A" with Prenom "B" gives "A B", the same order
    /// InfoDisabledServiceMapper uses.
    /// </summary>
    public string GetNomPrenom() => $"{Nom} {Prenom}";
}
