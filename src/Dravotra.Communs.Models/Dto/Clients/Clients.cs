/*
 * Client DTOs for the generic parameter services: two filters, two read projections, and an edit
 * model used both to create and to update. Each read or edit model maps a Client to itself through
 * an expression and requires the AccesParametrageClient right on the agency.
 */
using System.Linq.Expressions;
using BlazorParameter.Commons.Interfaces;
using Dravotra.Communs.Abstractions.Attributes;
using Dravotra.Communs.Models.Entities;
using Dravotra.Utilisateurs.Models.Dto.Filters;
using Dravotra.Utilisateurs.Models.Rights;

namespace Dravotra.Communs.Models.Dto.Clients;

public class ClientFilter : EntityFilter<Client>;

public class GestionClientFilterData : EntityFilter<Client>;

[ApiRead(typeof(AccesParametrageClient))]
public class ClientReadData : IReadModel<Client, ClientReadData>
{
    public string Id { get; set; } = "";
    public string Createur { get; set; } = "";

    public Expression<Func<Client, ClientReadData>> Mapper => c => new ClientReadData { Id = c.Id, Createur = c.Createur };
}

[ApiRead(typeof(AccesParametrageClient))]
public class GestionClientViewModel : IReadModel<Client, GestionClientViewModel>
{
    public string Id { get; set; } = "";
    public string Createur { get; set; } = "";

    public Expression<Func<Client, GestionClientViewModel>> Mapper => c => new GestionClientViewModel { Id = c.Id, Createur = c.Createur };
}

/// <summary>
/// Carries both the read and create rights, as it is returned by GetClient and sent to
/// AddOrUpdateClient.
/// </summary>
[ApiRead(typeof(AccesParametrageClient)), ApiCreate(typeof(AccesParametrageClient))]
public class EditClientData : IReadModel<Client, EditClientData>, ICreateModel<Client>, IUpdateModel<Client>
{
    public string? Id { get; set; }
    public string Createur { get; set; } = "";

    public Expression<Func<Client, EditClientData>> Mapper => c => new EditClientData { Id = c.Id, Createur = c.Createur };

    public Task<Client> GetEntity()
    {
        // A blank or whitespace Id becomes a new GUID, written back to the form so the caller
        // learns the stored id.
        Id = string.IsNullOrWhiteSpace(Id) ? Guid.NewGuid().ToString() : Id;
        return Task.FromResult(new Client { Id = Id, Createur = Createur });
    }

    /// <summary>Le créateur reste celui de l'ajout.</summary>
    public void UpdateEntity(Client entity)
    {
    }
}
