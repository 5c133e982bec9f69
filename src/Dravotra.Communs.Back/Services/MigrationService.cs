/*
 * Deletes every Role whose tool value is 12, across all agencies, through ClearLegacyRoleKizeo.
 */
using Anum.Miscellaneous.Attributes;
using Dravotra.Utilisateurs.Models.Entities;
using Nabu.Data;
using Nabu.Data.Extents;

namespace Dravotra.Communs.Back.Services;

[Service]
public class MigrationService(IDao dao)
{
    private readonly IDao _dao = dao;

    public async Task ClearLegacyRoleKizeo()
    {
        await this._dao.DeleteAsync<Role>(r => (int)r.Tool == 12);
    }
}
