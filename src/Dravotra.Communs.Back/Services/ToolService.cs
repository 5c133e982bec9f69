/*
 * Reads tool information records through IDao and projects them to ToolInfoData, either the single
 * record for a tool and agency or all records.
 */
using Dravotra.Communs.Abstractions.IServices;
using Dravotra.Communs.Models.Dto.InfoTools;
using Dravotra.Communs.Models.Entities;
using Dravotra.Utilisateurs.Models.Entities;
using Nabu.Data;

namespace Dravotra.Communs.Back.Services
{
    public class ToolService : IToolService
    {
        private readonly IDao _dao;

        public ToolService(IDao dao)
        {
            _dao = dao;
        }

        public async Task<ToolInfoData?> GetInfoTool(EDravotraTool tool, string idAgence)
        {
            // Returns null when no record matches both the tool and the agency.
            return await _dao.SelectFirstOrDefaultAsync<ToolInfo, ToolInfoData>(t => t.Tool == tool && t.IdAgence == idAgence);
        }

        public async Task<IEnumerable<ToolInfoData>> GetInfoTools()
        {
            return await _dao.SelectAllAsync<ToolInfo, ToolInfoData>();
        }
    }
}
