/*
 * Dashboard DTOs: a filter, a read model, a form model for create and update, and two projections,
 * one for the toggle check and one for a user's dashboards. Read and create require
 * AccesParametrageTableauDeBord; the two projections carry no attribute and read through the
 * Service, Manager and link navigations. The form turns a null Code into an empty string and
 * stamps Update with UTC now on both create and update.
 */
using System.Linq.Expressions;
using BlazorParameter.Commons.Interfaces;
using Dravotra.Communs.Abstractions.Attributes;
using Dravotra.Utilisateurs.Models.Dto.Filters;
using Dravotra.Utilisateurs.Models.Entities;
using Dravotra.Utilisateurs.Models.Rights;
using Nabu.Data.Querying;

namespace Dravotra.Communs.Models.Dto.TableauxDeBord;

public class TableauDeBordFilter : EntityFilter<TableauDeBord>;

[ApiRead(typeof(AccesParametrageTableauDeBord))]
public class TableauDeBordReadData : IReadModel<TableauDeBord, TableauDeBordReadData>
{
    public string Id { get; set; } = "";
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
    public string IdAgence { get; set; } = "";
    public string ServiceId { get; set; } = "";
    public bool Enabled { get; set; }
    public string? IdManager { get; set; }
    public string? IdReferent { get; set; }

    public Expression<Func<TableauDeBord, TableauDeBordReadData>> Mapper => t => new TableauDeBordReadData
    {
        Id = t.Id, Code = t.Code, Name = t.Name, IdAgence = t.IdAgence, ServiceId = t.ServiceId, Enabled = t.Enabled, IdManager = t.IdManager, IdReferent = t.IdReferent
    };
}

[ApiCreate(typeof(AccesParametrageTableauDeBord))]
public class TableauDeBordFormData : ICreateModel<TableauDeBord>, IUpdateModel<TableauDeBord>
{
    public string? Id { get; set; }
    /// <summary>
    /// Nullable on the form, but the entity always gets a string: null becomes empty on both create
    /// and update.
    /// </summary>
    public string? Code { get; set; }
    public string Name { get; set; } = "";
    public string IdAgence { get; set; } = "";
    public string ServiceId { get; set; } = "";
    public string? ManagerId { get; set; }
    public string? ReferentId { get; set; }

    public Task<TableauDeBord> GetEntity()
    {
        // A blank or whitespace Id becomes a new GUID written back to the form, and new dashboards
        // start enabled.
        Id = string.IsNullOrWhiteSpace(Id) ? Guid.NewGuid().ToString() : Id;
        return Task.FromResult(new TableauDeBord
        {
            Id = Id, Code = Code ?? "", Name = Name, IdAgence = IdAgence, ServiceId = ServiceId, IdManager = ManagerId, IdReferent = ReferentId, Enabled = true, Update = DateTime.UtcNow
        });
    }

    /// <summary>
    /// IdAgence and Enabled are not copied, so the dashboard stays in its agency and keeps its
    /// state.
    /// </summary>
    public void UpdateEntity(TableauDeBord entity)
    {
        entity.Code = Code ?? "";
        entity.Name = Name;
        entity.ServiceId = ServiceId;
        entity.IdManager = ManagerId;
        entity.IdReferent = ReferentId;
        entity.Update = DateTime.UtcNow;
    }
}

/// <summary>Ce que l'activation ou la désactivation d'un tableau de bord va changer.</summary>
public class InfoToggleTdB
{
    public string Id { get; set; } = "";
    public string Code { get; set; } = "";
    public bool Enabled { get; set; }
    public bool ServiceEnabled { get; set; }
    public string? ManagerName { get; set; }
    public int NbUtilisateurs { get; set; }
}

public class InfoToggleTdBMapper : ISelectMapper<TableauDeBord, InfoToggleTdB>
{
    /// <summary>
    /// ManagerName is Nom then Prenom, for example Durand Marie, or null when there is no manager.
    /// NbUtilisateurs counts the user links, and ServiceEnabled reflects the parent service.
    /// </summary>
    public Expression<Func<TableauDeBord, InfoToggleTdB>> Mapper => t => new InfoToggleTdB
    {
        Id = t.Id,
        Code = t.Code,
        Enabled = t.Enabled,
        ServiceEnabled = t.Service.Enabled,
        ManagerName = t.Manager == null ? null : t.Manager.Nom + " " + t.Manager.Prenom,
        NbUtilisateurs = t.UserTableauDeBordLinks.Count
    };
}

/// <summary>Tableau de bord accessible à un utilisateur (le contexte : son identifiant), avec ce qu'il y est.</summary>
public class TableauDeBordUserData : IContextSelectMapper<TableauDeBord, TableauDeBordUserData, string>
{
    public string Id { get; set; } = "";
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
    public string ServiceName { get; set; } = "";
    public bool EstManager { get; set; }
    public bool EstChefService { get; set; }

    /// <summary>
    /// The context is an identifiant: with context mdurand, EstManager is true only if the
    /// manager's Identifiant is mdurand, and EstChefService works the same way for the service
    /// head. Both can be true, and a missing manager or head gives false.
    /// </summary>
    public Expression<Func<TableauDeBord, TableauDeBordUserData>> GetMapper(string context) => t => new TableauDeBordUserData
    {
        Id = t.Id,
        Code = t.Code,
        Name = t.Name,
        ServiceName = t.Service.Name,
        EstManager = t.Manager != null && t.Manager.Identifiant == context,
        EstChefService = t.Service.ChefService != null && t.Service.ChefService.Identifiant == context
    };
}
