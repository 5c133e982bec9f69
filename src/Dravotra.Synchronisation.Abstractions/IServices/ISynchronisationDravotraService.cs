/*
 * Contract of one asynchronous call returning TdbServiceAgenceInfoDto items for an optional ticks
 * value.
 */
using Dravotra.Synchronisation.Abstractions.Models.Dtos;

namespace Dravotra.Synchronisation.Abstractions.IServices;

public interface ISynchronisationDravotraService
{
    Task<IEnumerable<TdbServiceAgenceInfoDto>> GetTdbServiceAgenceInfos(long? ticks);
}
