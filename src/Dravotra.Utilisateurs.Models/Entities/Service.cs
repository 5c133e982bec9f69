/*
 * Entity for a service of one agency. It has an optional chef user, an optional delegation
 * ceiling, an update time and the tableaux de bord linked to it.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Nabu.Data.Models;

namespace Dravotra.Utilisateurs.Models.Entities;

public class Service : Entity, IAgencySpecificEntity
{
    public string Name { get; set; } = "";
    public string IdAgence { get; set; } = "";
    public bool Enabled { get; set; }
    public string? IdChefService { get; set; }
    public decimal? MontantMaxDelegation { get; set; }
    public DateTime Update { get; set; }

    [ForeignKey(nameof(IdAgence))]
    public Agence Agence { get; set; } = null!;

    [ForeignKey(nameof(IdChefService))]
    public User? ChefService { get; set; }

    public List<TableauDeBord> TableauDeBords { get; set; } = [];
}
