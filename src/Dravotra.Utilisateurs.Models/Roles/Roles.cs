using Dravotra.Utilisateurs.Models.Entities;
using Dravotra.Utilisateurs.Models.Rights;
using Dravotra.Utilisateurs.Models.Rights.CommunsRights;

namespace Dravotra.Utilisateurs.Models.Roles;

/// <summary>Rôle sur une ressource (l'identifiant d'une agence), avec les droits qu'il accorde.</summary>
public abstract class AbstractDravotraRole(string resourceValueIdentity)
{
    public string ResourceValueIdentity { get; } = resourceValueIdentity;
    public virtual EDravotraTool Tool => EDravotraTool.Portail;
    public string IdentityName => GetType().FullName!;
    public abstract IReadOnlyCollection<Type> Rights { get; }
}

/// <summary>Administre le paramétrage d'une agence.</summary>
public class AdministrateurAgence(string agenceId) : AbstractDravotraRole(agenceId)
{
    public override IReadOnlyCollection<Type> Rights =>
    [
        typeof(AccesParametrageNumeroAffaire), typeof(AccesParametrageNumeroCompte), typeof(AccesParametrageClient),
        typeof(AccesParametragePoste), typeof(AccesParametrageTypeContrat), typeof(AccesParametrageService),
        typeof(AccesParametrageTableauDeBord), typeof(AccesInfoTools), typeof(UpdateUserRights), typeof(EditUserPortail)
    ];
}

/// <summary>Manager du portail : chef d'un service ou manager d'un tableau de bord de l'agence.</summary>
public class ManagerPortail(string agenceId) : AbstractDravotraRole(agenceId)
{
    public override IReadOnlyCollection<Type> Rights => [typeof(AccesParametrageTableauDeBord), typeof(EditUserPortail)];
}
