/*
 * Supplies dashboard, service and agency data for synchronisation. It returns either every
 * dashboard or only those where the dashboard, its service or its agency changed at or after a
 * given instant.
 */
using System.Linq.Expressions;
using Dravotra.Communs.Back.Mappers;
using Dravotra.Synchronisation.Abstractions.IServices;
using Dravotra.Synchronisation.Abstractions.Models.Dtos;
using Dravotra.Utilisateurs.Models.Entities;
using Nabu.Data;
using Nabu.Data.Extents;
using Nabu.Data.Querying;

namespace Dravotra.Communs.Back.Services;

public class SynchronisationDravotraService(IDao dao):ISynchronisationDravotraService
{
    public async Task<IEnumerable<TdbServiceAgenceInfoDto>> GetTdbServiceAgenceInfos(long? ticks)
    {
        var specification = new Specification<TableauDeBord>();
        // With no ticks the criterion matches everything, giving a full resynchronisation.
        specification.Criteria = tdb => true;
        if (ticks.HasValue)
        {
            // The value is read as a UTC tick count. Because the comparison is >=, rows stamped
            // exactly at the last sync instant are sent again.
            var lastSyncDate = new DateTime(ticks.Value, DateTimeKind.Utc);
            specification.Criteria = tdb => tdb.Update >= lastSyncDate || tdb.Service.Update >= lastSyncDate || tdb.Agence.Update >= lastSyncDate;
        }

        return await dao.SelectAsync<TableauDeBord, TdbServiceAgenceInfoDto, TdbServiceAgenceInfoMapper>(specification.Criteria);
    }
}
