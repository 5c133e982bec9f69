/*
 * Projections of the ToolInfo entity: full tool settings, a management row that renames IdAgence
 * to AgenceId, and the logout URI alone. None of them carries ApiRead or ApiCreate attributes.
 */
using System.Linq.Expressions;
using Dravotra.Communs.Models.Entities;
using Dravotra.Utilisateurs.Models.Dto.Filters;
using Dravotra.Utilisateurs.Models.Entities;
using Nabu.Data.Querying;

namespace Dravotra.Communs.Models.Dto.InfoTools;

public class GestionInfoToolFilterData : EntityFilter<ToolInfo>;

public class ToolInfoData : ISelectMapper<ToolInfo, ToolInfoData>
{
    public string Id { get; set; } = "";
    public string IdAgence { get; set; } = "";
    public EDravotraTool Tool { get; set; }
    public string BaseUri { get; set; } = "";
    public string? LogoutUri { get; set; }
    public bool IsActive { get; set; }

    public Expression<Func<ToolInfo, ToolInfoData>> Mapper => t => new ToolInfoData
    {
        Id = t.Id, IdAgence = t.IdAgence, Tool = t.Tool, BaseUri = t.BaseUri, LogoutUri = t.LogoutUri, IsActive = t.IsActive
    };
}

/// <summary>
/// Has no Mapper of its own: InfoToolMapper supplies the ToolInfo projection, while UpdateInfoTool
/// receives this class back from the caller.
/// </summary>
public class GestionInfoToolData
{
    public string Id { get; set; } = "";
    public string AgenceId { get; set; } = "";
    public EDravotraTool Tool { get; set; }
    public string BaseUri { get; set; } = "";
    public bool IsActive { get; set; }
}

public class InfoToolMapper : ISelectMapper<ToolInfo, GestionInfoToolData>
{
    public Expression<Func<ToolInfo, GestionInfoToolData>> Mapper => t => new GestionInfoToolData
    {
        Id = t.Id, AgenceId = t.IdAgence, Tool = t.Tool, BaseUri = t.BaseUri, IsActive = t.IsActive
    };
}

public class LogoutInfoToolData : ISelectMapper<ToolInfo, LogoutInfoToolData>
{
    public string? LogoutUri { get; set; }

    /// <summary>
    /// Projects only LogoutUri, which stays null for tools without one.
    /// </summary>
    public Expression<Func<ToolInfo, LogoutInfoToolData>> Mapper => t => new LogoutInfoToolData { LogoutUri = t.LogoutUri };
}
