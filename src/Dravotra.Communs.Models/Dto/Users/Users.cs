/*
 * Reads users together with their state in one agency. UserFilter adds an agency id to the id and
 * paging filter. UserReadData projects each User with its own fields, plus Actif and IdService
 * taken from that agency's UserAgenceLinks. Mapper builds the projection from an empty filter, so
 * its IdAgence is null. GetMapper reads the agency from whatever filter it is given.
 */
using System.Linq.Expressions;
using BlazorParameter.Commons.Interfaces;
using Dravotra.Communs.Abstractions.Attributes;
using Dravotra.Utilisateurs.Models.Dto.Filters;
using Dravotra.Utilisateurs.Models.Entities;
using Dravotra.Utilisateurs.Models.Rights.CommunsRights;
using Nabu.Data.Querying;

namespace Dravotra.Communs.Models.Dto.Users;

/// <summary>Filtre des utilisateurs ; IdAgence est l'agence dont la lecture donne l'état de chacun.</summary>
public class UserFilter : EntityFilter<User>
{
    public string? IdAgence { get; set; }
}

[ApiRead(typeof(EditUserPortail))]
public class UserReadData : IReadModel<User, UserReadData>, IContextSelectMapper<User, UserReadData, UserFilter>
{
    public string Id { get; set; } = "";
    public string Identifiant { get; set; } = "";
    public string Nom { get; set; } = "";
    public string Prenom { get; set; } = "";
    public string IdAgencePrincipale { get; set; } = "";
    public string? PhoneNumber { get; set; }
    public bool AllowPhoneEdit { get; set; }
    public bool Actif { get; set; }
    public string? IdService { get; set; }

    public Expression<Func<User, UserReadData>> Mapper => GetMapper(new UserFilter());

    /// <summary>Actif et IdService sont ceux du lien de l'utilisateur à l'agence du filtre.</summary>
    public Expression<Func<User, UserReadData>> GetMapper(UserFilter context)
    {
        // The agency id is copied to a local, so the expression captures this string and not the
        // filter object.
        var idAgence = context.IdAgence;
        // Actif is true when any link to the agency is enabled. IdService comes from the first
        // link to the agency and is null when there is none. Example: links (A, enabled, S1) and
        // (B, disabled, S2) read with agency B give Actif false and IdService S2.
        return u => new UserReadData
        {
            Id = u.Id, Identifiant = u.Identifiant, Nom = u.Nom, Prenom = u.Prenom, IdAgencePrincipale = u.IdAgencePrincipale,
            PhoneNumber = u.PhoneNumber, AllowPhoneEdit = u.AllowPhoneEdit,
            Actif = u.UserAgenceLinks.Any(l => l.Enabled && l.IdAgence == idAgence),
            IdService = u.UserAgenceLinks.Where(l => l.IdAgence == idAgence).Select(l => l.IdService).FirstOrDefault()
        };
    }
}
