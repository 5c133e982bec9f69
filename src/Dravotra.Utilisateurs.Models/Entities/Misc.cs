using System.ComponentModel;
using Nabu.Data.Models;

namespace Dravotra.Utilisateurs.Models.Entities;

public interface IAgencySpecificEntity
{
    string? IdAgence { get; }
}

/// <summary>Outil réservé au back : il n'a pas d'information d'outil par agence.</summary>
[AttributeUsage(AttributeTargets.Field)]
public class BackOnlyAttribute : Attribute;

public enum EDravotraTool
{
    [Description("Portail Dravotra")] Portail = 1,
    [Description("OMS")] OMS = 2,
    [Description("Synchronisation"), BackOnly] Synchronisation = 3,
}

public class Poste : Entity;

public class TypeContrat : Entity;
