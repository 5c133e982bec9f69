/*
 * What login reports about a user: a connection flag, display name, main agency id, and Role
 * entities wrapped in UserRoleInfo.
 */
using Dravotra.Utilisateurs.Models.Entities;

namespace Dravotra.Utilisateurs.Models.Dto.Login;

public class UserInfo
{
    public bool IsConnected { get; set; }
    public string? DisplayName { get; set; }
    public string? AgencePrincipaleId { get; set; }
    public IEnumerable<UserRoleInfo> Roles { get; set; } = [];
}

public record UserRoleInfo(Role Role);
