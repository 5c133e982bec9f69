/*
 * Per-agency settings for one Dravotra tool: its base URI, an optional logout URI, and whether it
 * is active for that agency.
 */
using Dravotra.Utilisateurs.Models.Entities;
using Nabu.Data.Models;

namespace Dravotra.Communs.Models.Entities;

public class ToolInfo : Entity
{
    public string IdAgence { get; set; } = "";
    public EDravotraTool Tool { get; set; }
    public string BaseUri { get; set; } = "";
    public string? LogoutUri { get; set; }
    public bool IsActive { get; set; }
}
