/*
 * Read shapes for services. One gives the delegation ceiling with the chef's name; the other,
 * built by InfoDisabledServiceMapper, describes what disabling a service affects.
 */
using System.Linq.Expressions;
using Dravotra.Utilisateurs.Models.Entities;
using Nabu.Data.Querying;

namespace Dravotra.Utilisateurs.Models.Dto.Services;

public class MontantDelegationInfo
{
    public string? ChefServiceName { get; set; }
    public decimal? MontantMaxDelegation { get; set; }
}

/// <summary>Ce que la désactivation d'un service va changer.</summary>
public class InfoDisabledService
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public bool Enabled { get; set; }
    public string? ChefServiceName { get; set; }
    public int NbTableauxDeBordActifs { get; set; }
}

public class InfoDisabledServiceMapper : ISelectMapper<Service, InfoDisabledService>
{
    /// <summary>
    /// ChefServiceName is null when there is no chef, otherwise "Nom Prenom".
    /// NbTableauxDeBordActifs counts only enabled tableaux: three linked tableaux with two enabled
    /// give 2.
    /// </summary>
    public Expression<Func<Service, InfoDisabledService>> Mapper => s => new InfoDisabledService
    {
        Id = s.Id,
        Name = s.Name,
        Enabled = s.Enabled,
        ChefServiceName = s.ChefService == null ? null : s.ChefService.Nom + " " + s.ChefService.Prenom,
        NbTableauxDeBordActifs = s.TableauDeBords.Count(t => t.Enabled)
    };
}
