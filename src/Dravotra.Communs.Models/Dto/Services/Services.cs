/*
 * Service DTOs: a filter, a read model that needs AccesParametrageService, and a form model for
 * create and update that needs the same right to create. New services start enabled, and both
 * create and update stamp Update with UTC now.
 */
using System.Linq.Expressions;
using BlazorParameter.Commons.Interfaces;
using Dravotra.Communs.Abstractions.Attributes;
using Dravotra.Utilisateurs.Models.Dto.Filters;
using Dravotra.Utilisateurs.Models.Entities;
using Dravotra.Utilisateurs.Models.Rights;

namespace Dravotra.Communs.Models.Dto.Services;

public class ServiceFilter : EntityFilter<Service>;

[ApiRead(typeof(AccesParametrageService))]
public class ServiceReadData : IReadModel<Service, ServiceReadData>
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string IdAgence { get; set; } = "";
    public bool Enabled { get; set; }
    public string? IdChefService { get; set; }
    public decimal? MontantMaxDelegation { get; set; }

    public Expression<Func<Service, ServiceReadData>> Mapper => s => new ServiceReadData
    {
        Id = s.Id, Name = s.Name, IdAgence = s.IdAgence, Enabled = s.Enabled, IdChefService = s.IdChefService, MontantMaxDelegation = s.MontantMaxDelegation
    };
}

[ApiCreate(typeof(AccesParametrageService))]
public class ServiceFormData : ICreateModel<Service>, IUpdateModel<Service>
{
    public string? Id { get; set; }
    public string Name { get; set; } = "";
    public string IdAgence { get; set; } = "";
    public string? ChefServiceId { get; set; }
    public decimal? MontantMaxDelegation { get; set; }

    public Task<Service> GetEntity()
    {
        // A blank Id gets a new GUID written back to the form, and ChefServiceId lands in
        // IdChefService.
        Id = string.IsNullOrWhiteSpace(Id) ? Guid.NewGuid().ToString() : Id;
        return Task.FromResult(new Service
        {
            Id = Id, Name = Name, IdAgence = IdAgence, IdChefService = ChefServiceId, MontantMaxDelegation = MontantMaxDelegation, Enabled = true, Update = DateTime.UtcNow
        });
    }

    /// <summary>
    /// IdAgence and Enabled are not copied; changing the state is left to
    /// IServiceService.ToggleEtat.
    /// </summary>
    public void UpdateEntity(Service entity)
    {
        entity.Name = Name;
        entity.IdChefService = ChefServiceId;
        entity.MontantMaxDelegation = MontantMaxDelegation;
        entity.Update = DateTime.UtcNow;
    }
}
