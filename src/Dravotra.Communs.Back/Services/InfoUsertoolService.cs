/*
 * Decides whether a user can be disabled in an agency by asking every tool registered for that
 * agency. CheckCanDisabledUser loads each tool's base URI and calls that tool's check endpoint
 * through CheckUserCanBeDisabled. It gathers every refusal into one CantDisableUser and throws it
 * as a CantDisableUserException. If the agency has no tools, or no tool refuses, it returns
 * normally.
 */
using Dravotra.EditUser.Lib.Abstractions.Dtos;
using Dravotra.EditUser.Lib.Abstractions.Exceptions;
using Dravotra.Utilisateurs.Abstractions.IServices;
using Dravotra.Utilisateurs.Models.Entities;
using Hydra.Enum.Extents;
using Hydra.Http;
using Hydra.Http.Extents;
using Hydra.Uri.Extents;
using Nabu.Data;
using Nabu.Data.Extents;
using System.Net.Http;

namespace Dravotra.Communs.Back.Services;

public class InfoUsertoolService : IInfoUsertoolService
{
    private readonly IDao _dao;

    public InfoUsertoolService(IDao dao)
    {
        this._dao = dao;
    }

    public async Task CheckCanDisabledUser(string identifiant, string idAgence)
    {
        var toolInfos = await this._dao.SelectAsync<Dravotra.Communs.Models.Entities.ToolInfo, (EDravotraTool tool, string baseUri)>(
            ti => ti.IdAgence == idAgence,
            ti => new(ti.Tool, ti.BaseUri));

        CantDisableUser? cantDisableUser = null;

        foreach (var (tool, url) in toolInfos)
        {
            var cantDisableUserItem = await this.CheckUserCanBeDisabled(identifiant, idAgence, tool, url);

            if (cantDisableUserItem != null)
            {
                // The container is created only on the first refusal, so a null value after the
                // loop means no tool objected.
                cantDisableUser ??= new();
                cantDisableUser.Items.Add(cantDisableUserItem);
            }
        }

        if (cantDisableUser != null)
        {
            throw new CantDisableUserException(cantDisableUser);
        } 
    }

    /// <summary>
    /// Returns an item only when the tool answers with a success status and IsOk false. A network
    /// error, a non-success status or an unreadable body all return null, so a tool that cannot be
    /// reached never blocks disabling.
    /// </summary>
    private async Task<CantDisabledUserExceptionItem?> CheckUserCanBeDisabled(string identifiant, string idAgence, EDravotraTool tool, string url)
    {
        // The request goes to the base URI followed by
        // api/EditionUserDravotra/CheckUserCanBeDisable, with the tool enum sent below as its
        // integer value.
        var uri = UriExtent.Combine(new Uri(url), false, "api", "EditionUserDravotra", "CheckUserCanBeDisable");

        var urlParameters = new Dictionary<string, object?>
        {
            ["identifiant"] = identifiant,
            ["idAgence"] = idAgence,
            ["tool"] = (int)tool
        };

        var headers = new Dictionary<string, string>
        {
            ["token"] = "<api-token>"
        };

        var request = RequestBuilder.Create()
            .SetUrl(uri)
            .SetHeaders(headers)
            .SetMethod(HttpMethod.Get)
            .SetUrlParameters(urlParameters);

        HttpResponseMessage response;

        try
        {
            response = await HttpClientExtent.SendAsync(new HttpClient(), request.Build());
        }
        catch
        {
            return null;
        }

        if (!response.IsSuccessStatusCode)
        {
            return null;
        }

        UserDisablingInfo? userDisablingInfo;

        try
        {
            userDisablingInfo = await response.ReadJsonContent<UserDisablingInfo>();
        }
        catch
        {
            return null;
        }

        // A null body counts as no objection. The tool is reported by its enum description.
        if (userDisablingInfo != null && !userDisablingInfo.IsOk)
        {
            return new()
            {
                Tool = tool.GetDescription(),
                TextFormat = userDisablingInfo.TextFormat,
            };
        }

        return null;
    }
}
