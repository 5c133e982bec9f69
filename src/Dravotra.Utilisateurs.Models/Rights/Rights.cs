/*
 * Rights are one class per permission, each bound to an agency id. Roles list right types, and
 * Role.Authorize grants a right only when the agency ids match and the role's list contains the
 * right's exact type, so subclasses of a listed right do not match.
 */
namespace Dravotra.Utilisateurs.Models.Rights;

/// <summary>Droit sur une ressource (l'identifiant d'une agence).</summary>
public abstract class AbstractDravotraRight(string resourceValueIdentity)
{
    public string ResourceValueIdentity { get; } = resourceValueIdentity;
    /// <summary>
    /// This is the short type name, such as "AccesInfoTools". It is not namespace-qualified, unlike
    /// a role's IdentityName.
    /// </summary>
    public string DisplayName => GetType().Name;
}

public class AccesParametrageNumeroAffaire(string agenceId) : AbstractDravotraRight(agenceId);

public class AccesParametrageNumeroCompte(string agenceId) : AbstractDravotraRight(agenceId);

public class AccesParametrageClient(string agenceId) : AbstractDravotraRight(agenceId);

public class AccesParametragePoste(string agenceId) : AbstractDravotraRight(agenceId);

public class AccesParametrageTypeContrat(string agenceId) : AbstractDravotraRight(agenceId);

public class AccesParametrageService(string agenceId) : AbstractDravotraRight(agenceId);

public class AccesParametrageTableauDeBord(string agenceId) : AbstractDravotraRight(agenceId);

public class AccesInfoTools(string agenceId) : AbstractDravotraRight(agenceId);

public class UpdateUserRights(string agenceId) : AbstractDravotraRight(agenceId);
