using Dravotra.Utilisateurs.Models.Rights;

namespace Dravotra.Communs.Abstractions.Attributes;

/// <summary>Droit qu'il faut sur l'agence pour lire ce type de données.</summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class ApiReadAttribute(Type right) : Attribute
{
    public AbstractDravotraRight GetReadRight(string agenceId) => (AbstractDravotraRight)Activator.CreateInstance(right, agenceId)!;
}

/// <summary>Droit qu'il faut sur l'agence pour créer ce type de données.</summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class ApiCreateAttribute(Type right) : Attribute
{
    public AbstractDravotraRight GetCreateRight(string agenceId) => (AbstractDravotraRight)Activator.CreateInstance(right, agenceId)!;
}
