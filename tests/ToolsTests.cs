/*
 * Runs the tool-related back-end services against a fresh Store per test, with a stub tool server
 * where a service calls out. The tests cover the check made before disabling a user, and paging
 * and editing tool entries under the agency administrator right. They also cover creating tool
 * rows per agency, the OMS synchronisation bots, and the ManagerPortail role tied to heading a
 * service.
 */
using Dravotra.Communs.Back.Services;
using Dravotra.Communs.Back.Services.Bots;
using Dravotra.Communs.Models.Entities;
using Dravotra.EditUser.Lib.Abstractions.Exceptions;
using Dravotra.Utilisateurs.Models.Entities;
using Dravotra.Utilisateurs.Models.Roles;
using Nabu.Data.Extents;
using Stubs.ToolServer;
using static Dravotra.Communs.Back.Tests.Store;

namespace Dravotra.Communs.Back.Tests;

public class ToolsTests
{
    [Fact]
    public async Task CheckCanDisabledUser_lists_the_refusing_tools_and_skips_the_unreachable_ones()
    {
        using var store = new Store();
        // The stub is given jdupont, the one user this test expects to be refused; mdurand is not
        // in that list.
        await using var server = new ToolServer(0, ["jdupont"]);
        await server.StartAsync();
        // The OMS entry points at a local port expected to refuse connections, so only the Portail
        // entry can yield a refusal item.
        await store.Dao.AddAsync(new List<ToolInfo>
        {
            new() { IdAgence = "A1", Tool = EDravotraTool.Portail, BaseUri = server.Url },
            new() { IdAgence = "A1", Tool = EDravotraTool.OMS, BaseUri = "http://127.0.0.1:1" }
        });
        var service = store.Get<InfoUsertoolService>();

        // Completing without an exception is the whole assertion for mdurand.
        await service.CheckCanDisabledUser("mdurand", "A1");
        var refused = await Assert.ThrowsAsync<CantDisableUserException>(() => service.CheckCanDisabledUser("jdupont", "A1"));

        var item = Assert.Single(refused.CantDisableUser.Items);
        Assert.Equal("Portail Dravotra", item.Tool);
        Assert.Equal("jdupont a encore des éléments ouverts (outil 1, agence A1)", item.TextFormat);
    }

    [Fact]
    public async Task GestionInfoTool_pages_and_changes_tools_under_the_right_of_the_agency()
    {
        using var store = new Store();
        await store.Dao.AddAsync(new List<ToolInfo>
        {
            new() { Id = "TI1", IdAgence = "A1", Tool = EDravotraTool.Portail, BaseUri = "http://portail", LogoutUri = "http://sso/logout" },
            new() { Id = "TI2", IdAgence = "A1", Tool = EDravotraTool.OMS, BaseUri = "http://oms", LogoutUri = "http://sso/logout" },
            new() { Id = "TI3", IdAgence = "A2", Tool = EDravotraTool.OMS, BaseUri = "http://oms", LogoutUri = "" }
        });
        var service = store.Get<GestionInfoToolService>();

        // The seeded admin administers A1 only, so changes to A1's TI1 and TI2 succeed while the
        // same calls on A2's TI3 must throw.
        await service.ToggleEtat(true, "TI1", "A1", As("admin"));
        await service.UpdateInfoTool(new() { Id = "TI2", AgenceId = "A1", BaseUri = "http://oms2", IsActive = true }, As("admin"));
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => service.ToggleEtat(true, "TI3", "A2", As("admin")));
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => service.UpdateInfoTool(new() { Id = "TI3", AgenceId = "A2", BaseUri = "x" }, As("admin")));
        // With three rows and a page size of two, Total still counts three while Datas holds two;
        // Order makes the comparison independent of row order.
        var page = await service.GetApiPanigationContainer(new() { PageSize = 2 }, default);

        Assert.Equal(3, page.Total);
        Assert.Equal([("TI1", "http://portail", true), ("TI2", "http://oms2", true)], page.Datas.Select(t => (t.Id, t.BaseUri, t.IsActive)).Order());
        // TI1 and TI2 share one logout address, which is expected only once.
        Assert.Equal(["http://sso/logout"], (await service.GetLogoutUrls()).Select(l => l.LogoutUri));
    }

    [Fact]
    public async Task InitInfoTools_removes_back_only_rows_and_adds_one_inactive_row_per_missing_tool()
    {
        using var store = new Store();
        await store.Dao.AddAsync(new List<ToolInfo>
        {
            new() { IdAgence = "A1", Tool = EDravotraTool.Synchronisation, BaseUri = "http://sync" },
            new() { IdAgence = "A1", Tool = EDravotraTool.Portail, BaseUri = "http://portail", IsActive = true }
        });

        // Expected effect: the Synchronisation row goes away, A1's active Portail row keeps its
        // state, and each agency gains an inactive row for each tool it lacked.
        await store.Get<GestionInfoToolService>().InitInfoTools();

        var tools = await store.Dao.ListAllAsync<ToolInfo>();
        Assert.Equal(
            [("A1", EDravotraTool.Portail, true), ("A1", EDravotraTool.OMS, false), ("A2", EDravotraTool.Portail, false), ("A2", EDravotraTool.OMS, false)],
            tools.Select(t => (t.IdAgence, t.Tool, t.IsActive)).OrderBy(t => t.IdAgence).ThenBy(t => t.Tool));
    }

    [Fact]
    public async Task Bots_send_to_OMS_what_changed_since_their_last_success()
    {
        using var store = new Store();
        await using var server = new ToolServer(0, []);
        await server.StartAsync();
        await store.Dao.AddAsync(new ToolInfo { IdAgence = "A1", Tool = EDravotraTool.OMS, BaseUri = server.Url, IsActive = true });
        var agencies = store.Get<SyncOMSAgenciesBotService>();

        // The first run sends both agencies; bumping A2's Update timestamp makes the second run
        // send only A2.
        await agencies.RunOnce();
        await store.Dao.UpdateAsync<Agence>(a => a.Id == "A2", a => a.Update = DateTime.UtcNow);
        await agencies.RunOnce();
        await store.Get<SyncOMSTableauDeBordBotService>().RunOnce();
        await store.Get<SyncOMSUsersBotService>().RunOnce();

        // The expected entries follow the order of the four runs above, each written as resource
        // name and ids.
        Assert.Equal(
            ["Agences A1,A2", "Agences A2", "TableauxDeBord T1", "Users admin"],
            server.Received.Select(r => $"{r.Resource} {string.Join(",", r.Ids)}"));
    }

    [Fact]
    public async Task GestionRoleManagerPortail_grants_the_role_while_the_user_heads_a_service_or_a_board()
    {
        using var store = new Store();
        // The user chef is linked to service S1 of agency A1.
        await store.AddUser("chef", "A1", "S1");
        var service = store.Get<GestionRoleDravotraService>();
        // Lists chef's roles as full type name and identity value, the form Grant stores.
        async Task<IEnumerable<string>> Roles() =>
            (await store.Dao.ListAllAsync<Role>()).Where(r => r.IdUser == "chef").Select(r => $"{r.RoleFullName} {r.RoleIdentityValue}");

        // Making chef head of S1 and recomputing must grant ManagerPortail scoped to A1, the
        // agency of S1.
        await store.Dao.UpdateAsync<Service>(s => s.Id == "S1", s => s.IdChefService = "chef");
        await service.GestionRoleManagerPortail("chef");
        Assert.Equal([$"{typeof(ManagerPortail).FullName} A1"], await Roles());

        // Clearing the head and recomputing must remove that role again.
        await store.Dao.UpdateAsync<Service>(s => s.Id == "S1", s => s.IdChefService = null);
        await service.GestionRoleManagerPortail("chef");
        Assert.Empty(await Roles());
    }
}
