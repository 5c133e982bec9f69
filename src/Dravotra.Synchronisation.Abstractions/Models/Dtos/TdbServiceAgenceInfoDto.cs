/*
 * Flat record joining a tableau de bord with its referent tableau, its service and its agency.
 * Each group carries ids, names, enabled flags, and manager or chef display names and
 * identifiants.
 */
namespace Dravotra.Synchronisation.Abstractions.Models.Dtos;

public class TdbServiceAgenceInfoDto
{
    public string IdTdb { get; set; } = "";
    public string CodeTdb { get; set; } = "";
    public string NameTdb { get; set; } = "";
    public bool EnableTdb { get; set; }
    public string? DisplayManagerTdb { get; set; }
    public string? IdentifiantManagerTdb { get; set; }

    /// <summary>
    /// The referent group is nullable throughout, including EnableTdbReferent, because
    /// TableauDeBord.IdReferent may be null.
    /// </summary>
    public string? IdTdbReferent { get; set; }
    public string? CodeTdbReferent { get; set; }
    public string? NameTdbReferent { get; set; }
    public bool? EnableTdbReferent { get; set; }
    public string? DisplayManagerPlusTdb { get; set; }
    public string? IdentifiantManagerPlusTdb { get; set; }

    public string IdService { get; set; } = "";
    public string NameService { get; set; } = "";
    /// <summary>
    /// Null when the service sets no ceiling, matching Service.MontantMaxDelegation.
    /// </summary>
    public decimal? MontantMaxDelegationService { get; set; }
    public bool EnableService { get; set; }
    public string? DisplayChefService { get; set; }
    public string? IdentifiantChefService { get; set; }

    public string IdAgence { get; set; } = "";
    public string IdentifiantAgence { get; set; } = "";
    public string NumeroBuAgence { get; set; } = "";
    public string NomBuAgence { get; set; } = "";
}
