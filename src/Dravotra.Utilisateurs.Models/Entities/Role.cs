using System.ComponentModel.DataAnnotations.Schema;
using Dravotra.Utilisateurs.Models.Rights;
using Dravotra.Utilisateurs.Models.Roles;
using Nabu.Data.Models;

namespace Dravotra.Utilisateurs.Models.Entities;

/// <summary>
/// Rôle d'un utilisateur : RoleFullName nomme la classe du rôle (dérivée d'AbstractDravotraRole),
/// RoleIdentityValue la ressource (l'agence) sur laquelle il s'applique.
/// </summary>
public class Role : Entity
{
    public string IdUser { get; set; } = "";
    public EDravotraTool Tool { get; set; }
    public string RoleFullName { get; set; } = "";
    public string RoleIdentityValue { get; set; } = "";

    [ForeignKey(nameof(IdUser))]
    public User User { get; set; } = null!;

    [NotMapped]
    public string ResourceValueIdentity => RoleIdentityValue;

    public bool Authorize(AbstractDravotraRight right) =>
        right.ResourceValueIdentity == RoleIdentityValue
        && Type.GetType(RoleFullName) is { } roleType
        && typeof(AbstractDravotraRole).IsAssignableFrom(roleType)
        && ((AbstractDravotraRole)Activator.CreateInstance(roleType, RoleIdentityValue)!).Rights.Contains(right.GetType());
}
