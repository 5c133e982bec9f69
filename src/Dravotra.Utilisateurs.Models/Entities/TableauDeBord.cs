/*
 * Entity for a tableau de bord belonging to one agency and one service. It has an optional manager
 * user and an optional referent, which is another TableauDeBord reached through IdReferent.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Nabu.Data.Models;

namespace Dravotra.Utilisateurs.Models.Entities;

public class TableauDeBord : Entity, IAgencySpecificEntity
{
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
    public string IdAgence { get; set; } = "";
    public string ServiceId { get; set; } = "";
    public bool Enabled { get; set; }
    public string? IdManager { get; set; }
    public string? IdReferent { get; set; }
    public DateTime Update { get; set; }

    [ForeignKey(nameof(IdAgence))]
    public Agence Agence { get; set; } = null!;

    [ForeignKey(nameof(ServiceId))]
    public Service Service { get; set; } = null!;

    [ForeignKey(nameof(IdManager))]
    public User? Manager { get; set; }

    [ForeignKey(nameof(IdReferent))]
    public TableauDeBord? Referent { get; set; }

    /// <summary>
    /// The users attached to this tableau. This list is separate from the single Manager.
    /// </summary>
    public List<UserTableauDeBordLink> UserTableauDeBordLinks { get; set; } = [];
}
