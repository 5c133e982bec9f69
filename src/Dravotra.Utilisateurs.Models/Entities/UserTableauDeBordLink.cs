/*
 * Join entity attaching a user to a tableau de bord and storing the agency id as well. Both
 * navigations are required and set through their foreign keys.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Nabu.Data.Models;

namespace Dravotra.Utilisateurs.Models.Entities;

public class UserTableauDeBordLink : Entity
{
    public string IdUser { get; set; } = "";
    public string IdTableauDeBord { get; set; } = "";
    public string IdAgence { get; set; } = "";

    [ForeignKey(nameof(IdUser))]
    public User User { get; set; } = null!;

    [ForeignKey(nameof(IdTableauDeBord))]
    public TableauDeBord TableauDeBord { get; set; } = null!;
}
