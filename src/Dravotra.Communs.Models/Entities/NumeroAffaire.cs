/*
 * Entity holding a Numero and a Description for an agency. It records the creator's identifiant
 * and the creation time, and TableauDeBordId ties it to exactly one TableauDeBord.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Dravotra.Utilisateurs.Models.Entities;
using Nabu.Data.Models;

namespace Dravotra.Communs.Models.Entities;

public class NumeroAffaire : Entity
{
    public string Numero { get; set; } = "";
    public string Description { get; set; } = "";
    public string AgenceId { get; set; } = "";
    public string IdentifiantCreateur { get; set; } = "";
    public DateTime Creation { get; set; }
    public string TableauDeBordId { get; set; } = "";

    [ForeignKey(nameof(TableauDeBordId))]
    public TableauDeBord TableauDeBord { get; set; } = null!;
}
