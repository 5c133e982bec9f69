/*
 * Stored Agence entity with three text fields that default to empty strings, plus an Update date.
 */
using Nabu.Data.Models;

namespace Dravotra.Utilisateurs.Models.Entities;

public class Agence : Entity
{
    public string Identifiant { get; set; } = "";
    public string NumeroBu { get; set; } = "";
    public string NomBu { get; set; } = "";
    public DateTime Update { get; set; }
}
