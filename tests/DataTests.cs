/*
 * Exercises the shared data-access extensions and several read services against a fresh Store,
 * checking results against the rows each test adds plus what the assertions expect the store to
 * start with: a board T1 coded TDB1 in service S1 of agency A1, and a role on the Portail tool.
 * Each test adds rows through store.Dao, resolves a service with store.Get, calls it, then asserts
 * on the returned DTOs or on rows read back.
 */
using System.Linq.Expressions;
using Dravotra.Communs.Back.Mappers;
using Dravotra.Communs.Back.Services;
using Dravotra.Communs.Models.Dto.TableauxDeBord;
using Dravotra.Communs.Models.Entities;
using Dravotra.Synchronisation.Abstractions.Models.Dtos;
using Dravotra.Utilisateurs.Models.Dto.Services;
using Dravotra.Utilisateurs.Models.Entities;
using Nabu.Data.Extents;
using Nabu.Data.Querying;

namespace Dravotra.Communs.Back.Tests;

public class DataTests
{
    /// <summary>
    /// Groups boards by key and maps each group to its key and row count; grouped by ServiceId
    /// below, the store's TDB1 and the added TDB2 both fall under S1, giving (S1, 2).
    /// </summary>
    private class BoardsPerService : ISelectGroupByMapper<TableauDeBord, string, (string Service, int Count)>
    {
        public Expression<Func<IGrouping<string, TableauDeBord>, (string Service, int Count)>> GroupByMapper =>
            g => new ValueTuple<string, int>(g.Key, g.Count());
    }

    [Fact]
    public async Task ClearLegacyRoleKizeo_deletes_only_the_roles_of_tool_12()
    {
        using var store = new Store();
        await store.Dao.AddAsync(new Role { IdUser = "admin", Tool = (EDravotraTool)12, RoleFullName = "Kizeo", RoleIdentityValue = "A1" });

        await store.Get<MigrationService>().ClearLegacyRoleKizeo();

        var roles = await store.Dao.ListAllAsync<Role>();
        // The exact sequence [Portail] checks both sides: the tool-12 role is gone and the Portail
        // role the store starts with is kept.
        Assert.Equal([EDravotraTool.Portail], roles.Select(r => r.Tool));
    }

    [Fact]
    public async Task DaoExtent_selects_through_the_mapper_classes()
    {
        using var store = new Store();
        // T2 leaves Enabled unset; the single result of the Enabled criterion and the count of 1
        // active board for S1 show it counts as disabled, while its IdManager admin is what
        // becomes the ManagerName ADMIN P.
        await store.Dao.AddAsync(new TableauDeBord { Id = "T2", Code = "TDB2", Name = "Bureau", IdAgence = "A1", ServiceId = "S1", IdManager = "admin" });
        var dao = store.Dao;

        var all = await dao.SelectAllAsync<TableauDeBord, InfoToggleTdB, InfoToggleTdBMapper>();
        var picked = await dao.SelectAsync<TableauDeBord, InfoToggleTdB, InfoToggleTdBMapper>(t => t.Code == "TDB2");
        var bySpec = await dao.SelectAsync<TableauDeBord, TdbServiceAgenceInfoDto, TdbServiceAgenceInfoMapper>(new Specification<TableauDeBord> { Criteria = t => t.Enabled });
        var first = await dao.SelectFirstOrDefaultAsync<Service, InfoDisabledService, InfoDisabledServiceMapper>(s => s.Id == "S1");
        // The test expects TDB2 first, so this OrderBy with true sorts codes from highest to
        // lowest before the first row is taken.
        var firstBySpec = await dao.SelectFirstOrDefaultAsync<TableauDeBord, InfoToggleTdB, InfoToggleTdBMapper>(
            new Specification<TableauDeBord>().OrderBy(t => t.Code, true));
        var grouped = await dao.SelectGroupBy<TableauDeBord, string, (string Service, int Count), BoardsPerService>(
            new Specification<TableauDeBord>(), t => t.ServiceId);

        // Sorted before comparing so the check does not depend on the order the rows come back in.
        Assert.Equal(["TDB1", "TDB2"], all.Select(t => t.Code).Order());
        Assert.Equal("ADMIN P", Assert.Single(picked).ManagerName);
        Assert.Equal("agence-1", Assert.Single(bySpec).IdentifiantAgence);
        Assert.Equal(1, first!.NbTableauxDeBordActifs);
        Assert.Equal("TDB2", firstBySpec!.Code);
        Assert.Equal(("S1", 2), Assert.Single(grouped));
    }

    [Fact]
    public async Task GetTdbServiceAgenceInfos_gives_every_board_or_those_changed_since_the_ticks()
    {
        using var store = new Store();
        var since = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        await store.Dao.AddAsync(new Service { Id = "S2", Name = "Etudes", IdAgence = "A1", Update = since, IdChefService = "admin" });
        // T2 carries no Update of its own; it is still expected among the changed boards, next to
        // its service S2 stamped exactly at since.
        await store.Dao.AddAsync(new TableauDeBord { Id = "T2", Code = "TDB2", Name = "Bureau", IdAgence = "A1", ServiceId = "S2", IdReferent = "T1" });
        await store.Dao.AddAsync(new TableauDeBord { Id = "T3", Code = "TDB3", Name = "Neuf", IdAgence = "A2", ServiceId = "S1", Update = since.AddDays(1) });
        var service = store.Get<SynchronisationDravotraService>();

        // null skips the date filter and returns every board; the ticks of since return only T2
        // and T3, leaving TDB1 out.
        var all = await service.GetTdbServiceAgenceInfos(null);
        var changed = await service.GetTdbServiceAgenceInfos(since.Ticks);

        Assert.Equal(["TDB1", "TDB2", "TDB3"], all.Select(t => t.CodeTdb).Order());
        var t2 = Assert.Single(changed, t => t.IdTdb == "T2");
        // Each flattened field is resolved from another row: referent T1 gives its code TDB1,
        // service S2 its name and its chef admin shown as ADMIN P, and agency A1 the name Nord.
        Assert.Equal(("TDB1", "Etudes", "ADMIN P", "Nord"), (t2.CodeTdbReferent, t2.NameService, t2.DisplayChefService, t2.NomBuAgence));
        Assert.Equal(["T2", "T3"], changed.Select(t => t.IdTdb).Order());
    }

    [Fact]
    public async Task ToolService_gives_the_tool_info_of_an_agency_and_all_of_them()
    {
        using var store = new Store();
        await store.Dao.AddAsync(new ToolInfo { IdAgence = "A1", Tool = EDravotraTool.OMS, BaseUri = "http://127.0.0.1:5100" });
        await store.Dao.AddAsync(new ToolInfo { IdAgence = "A2", Tool = EDravotraTool.OMS, BaseUri = "http://127.0.0.1:5200" });
        var service = store.Get<ToolService>();

        // Lookup is by tool and agency together: OMS in A2 returns the A2 row, Portail in A2 has
        // no row and comes back null, and the full list holds only the two rows added here.
        Assert.Equal("http://127.0.0.1:5200", (await service.GetInfoTool(EDravotraTool.OMS, "A2"))!.BaseUri);
        Assert.Null(await service.GetInfoTool(EDravotraTool.Portail, "A2"));
        Assert.Equal(2, (await service.GetInfoTools()).Count());
    }
}
