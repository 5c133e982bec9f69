/*
 * Right to edit users in an agency. It exposes its type name and agency id under other property
 * names.
 */
namespace Dravotra.Utilisateurs.Models.Rights.CommunsRights;

public class EditUserPortail(string agenceId) : AbstractDravotraRight(agenceId)
{
    public string IdentityName => DisplayName;
    public string ResourceValue => ResourceValueIdentity;
}
