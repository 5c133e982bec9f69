/*
 * Drives the organisation services for services, boards and users through a Store whose starting
 * data the assertions rely on: service S1 named Travaux in agency A1, board T1 coded TDB1 named
 * Chantiers in S1, and user admin shown as ADMIN P with the AdministrateurAgence role. Most tests
 * start from StoreWithChef, call a service under a principal from As, then read rows back through
 * store.Dao. Refusal tests check both the exception type and that refused calls left the stored
 * rows unchanged.
 */
using Dravotra.Communs.Back.Services;
using Dravotra.Communs.Models.Entities;
using Dravotra.Utilisateurs.Models.Entities;
using Dravotra.Utilisateurs.Models.Roles;
using Nabu.Data.Extents;
using static Dravotra.Communs.Back.Tests.Store;

namespace Dravotra.Communs.Back.Tests;

public class OrganisationTests
{
    /// <summary>
    /// Adds chef as a member of S1 in A1, then sets S1's IdChefService to him; the caller owns the
    /// returned store and disposes it.
    /// </summary>
    private static async Task<Store> StoreWithChef()
    {
        var store = new Store();
        await store.AddUser("chef", "A1", "S1");
        await store.Dao.UpdateAsync<Service>(s => s.Id == "S1", s => s.IdChefService = "chef");
        return store;
    }

    /// <summary>
    /// Keeps the part after the last dot of each of the user's role names, joined by commas, so a
    /// result of ManagerPortail means the user holds exactly that one role.
    /// </summary>
    private static async Task<string> Roles(Store store, string idUser) =>
        string.Join(",", (await store.Dao.ListAllAsync<Role>()).Where(r => r.IdUser == idUser).Select(r => r.RoleFullName.Split('.').Last()));

    [Fact]
    public async Task ServiceService_adds_a_service_whose_chef_leaves_his_former_one_then_updates_and_reads_it()
    {
        using var store = await StoreWithChef();
        var service = store.Get<ServiceService>();

        // chef already heads S1 when this new service names him; the later read shows Travaux with
        // no chef, so heading the new service moves him out of the old one.
        await service.AddOrUpdateService(new() { Name = "Etudes", IdAgence = "A1", ChefServiceId = "chef", MontantMaxDelegation = 5000 }, As("admin"));
        var etudes = (await service.ReadServices(new(), As("admin"))).Single(s => s.Name == "Etudes");
        // Passing the id back makes the same call rename the service instead of adding a second
        // one.
        await service.AddOrUpdateService(new() { Id = etudes.Id, Name = "Bureau d'études", IdAgence = "A1", ChefServiceId = "chef", MontantMaxDelegation = 5000 }, As("admin"));
        await store.Dao.AddAsync(new TableauDeBord { Id = "T2", Code = "TDB2", Name = "Plans", IdAgence = "A1", ServiceId = etudes.Id, Enabled = true });

        Assert.Equal([("Travaux", null), ("Bureau d'études", "chef")], (await service.ReadServices(new(), As("admin"))).Select(s => (s.Name, s.IdChefService)));
        // chef now belongs to the new service and is the only user it lists.
        Assert.Equal(["chef"], (await service.GetUserByService(etudes.Id)).Select(u => u.Value));
        Assert.Equal(["ADMIN P", "CHEF P"], (await service.GetUserByAgence("A1")).Select(u => u.DisplayName));
        // The delegation data is reached from the board: T2's service gives its chef's display
        // name and its 5000 ceiling.
        var delegation = await service.GetMontantDelegationInfo("T2");
        Assert.Equal(("CHEF P", 5000m), (delegation.ChefServiceName, delegation.MontantMaxDelegation));
        var disabledInfo = await service.GetCheckInfoDisabled(etudes.Id, "A1");
        // Only T2 is an enabled board of the renamed service, hence the count of 1.
        Assert.Equal(("Bureau d'études", 1), (disabledInfo.Name, disabledInfo.NbTableauxDeBordActifs));
        // Heading a service leaves chef with the ManagerPortail role and nothing else.
        Assert.Equal("ManagerPortail", await Roles(store, "chef"));
    }

    [Fact]
    public async Task ServiceService_disables_a_service_with_its_chef_inactive_links_boards_and_board_users()
    {
        using var store = await StoreWithChef();
        // chef's agency link is disabled first; while it is active the toggle refuses, as the
        // refusal test shows.
        await store.Dao.UpdateAsync<UserAgenceLink>(l => l.IdUser == "chef", l => l.Enabled = false);
        await store.Dao.UpdateAsync<TableauDeBord>(t => t.Id == "T1", t => t.IdManager = "admin");
        await store.Dao.AddAsync(new UserTableauDeBordLink { IdUser = "admin", IdTableauDeBord = "T1", IdAgence = "A1" });

        // Disabling S1 cascades: the service loses its chef, board T1 is disabled and loses its
        // manager, chef's link drops its service, and the user link on T1 is deleted.
        await store.Get<ServiceService>().ToggleEtat(false, "S1", "A1");

        var s1 = (await store.Dao.ListAllAsync<Service>()).Single();
        var t1 = (await store.Dao.ListAllAsync<TableauDeBord>()).Single();
        Assert.Equal((false, null), (s1.Enabled, s1.IdChefService));
        Assert.Equal((false, null), (t1.Enabled, t1.IdManager));
        Assert.Null((await store.Dao.ListAllAsync<UserAgenceLink>()).Single(l => l.IdUser == "chef").IdService);
        Assert.Empty(await store.Dao.ListAllAsync<UserTableauDeBordLink>());
    }

    [Fact]
    public async Task ServiceService_refuses_invalid_chefs_used_deletes_and_disabling_with_active_users()
    {
        using var store = await StoreWithChef();
        await store.AddUser("autre", "A2");
        // S2 starts enabled in A1 with no chef, users or boards, so it can be deleted once the
        // obstacles added below are removed again.
        await store.Dao.AddAsync(new Service { Id = "S2", Name = "Vide", IdAgence = "A1", Enabled = true });
        var service = store.Get<ServiceService>();

        // autre belongs to A2, so naming him chef of an A1 service is rejected as invalid data.
        await Assert.ThrowsAsync<InvalidDataException>(() => service.AddOrUpdateService(new() { Name = "X", IdAgence = "A1", ChefServiceId = "autre" }, As("admin")));
        // Naming chef, head of S1, as chef of the existing S2 is refused, unlike the creation in
        // the first test, which moved him.
        await Assert.ThrowsAsync<InvalidDataException>(() => service.AddOrUpdateService(new() { Id = "S2", Name = "X", IdAgence = "A1", ChefServiceId = "chef" }, As("admin")));
        // chef's link in S1 is still active here, so disabling S1 is not supported.
        await Assert.ThrowsAsync<NotSupportedException>(() => service.ToggleEtat(false, "S1", "A1"));
        // S1 still holds chef and board T1, so it cannot be deleted.
        await Assert.ThrowsAsync<InvalidOperationException>(() => service.DeleteService("S1"));
        // Deletion of S2 is then checked against one dependency at a time: a user linked to it,
        // then a board of it carrying an affair number, whose message names the numéro d'affaire.
        await store.Dao.AddAsync(new UserAgenceLink { IdUser = "autre", IdAgence = "A1", IdService = "S2" });
        await Assert.ThrowsAsync<InvalidOperationException>(() => service.DeleteService("S2"));
        await store.Dao.DeleteAsync<UserAgenceLink>(l => l.IdService == "S2");
        await store.Dao.AddAsync(new TableauDeBord { Id = "T2", Code = "TDB2", IdAgence = "A1", ServiceId = "S2" });
        await store.Dao.AddAsync(new NumeroAffaire { Numero = "NA", TableauDeBordId = "T2", AgenceId = "A1" });
        var usedByNumero = await Assert.ThrowsAsync<InvalidOperationException>(() => service.DeleteService("S2"));

        Assert.Contains("numéro d'affaire", usedByNumero.Message);
        await store.Dao.DeleteAsync<NumeroAffaire>(n => true);
        await store.Dao.DeleteAsync<TableauDeBord>(t => t.Id == "T2");
        // With the link, the number and the board gone, the delete goes through and only S1 is
        // left.
        await service.DeleteService("S2", As("admin"));
        Assert.Single(await store.Dao.ListAllAsync<Service>());
    }

    [Fact]
    public async Task TableauDeBordService_adds_updates_lists_and_deletes_boards()
    {
        using var store = await StoreWithChef();
        await store.Dao.AddAsync(new Service { Id = "S2", Name = "Etudes", IdAgence = "A1", Enabled = true });
        // S3 stays disabled; it is missing from the service choices below, which list only Etudes
        // and Travaux, sorted by name.
        await store.Dao.AddAsync(new Service { Id = "S3", Name = "Arrêté", IdAgence = "A1" });
        await store.AddUser("membre", "A1", "S1");
        var service = store.Get<TableauDeBordService>();

        // Naming chef as manager also gives him the ManagerPortail role checked below.
        await service.AddOrUpdateTableauDeBord(new() { Code = "TDB2", Name = "Plans", IdAgence = "A1", ServiceId = "S1", ManagerId = "chef", ReferentId = "T1" }, As("admin"));
        var t2 = (await service.ReadTableauxDeBord(new(), As("admin"))).Single(t => t.Code == "TDB2");
        await store.Dao.AddAsync(new TableauDeBord { Id = "T3", Code = "TDB3", IdAgence = "A1", ServiceId = "S1", IdReferent = t2.Id, Enabled = true });

        Assert.Equal(("chef", "T1"), (t2.IdManager, t2.IdReferent));
        Assert.Equal("ManagerPortail", await Roles(store, "chef"));
        Assert.Equal(["Etudes", "Travaux"], (await service.GetServiceSelectDatasByAgence("A1")).Select(s => s.DisplayName));
        // Asked for T3, only TDB1 is offered as a referent within S1, displayed as code then name.
        Assert.Equal(["TDB1 Chantiers"], (await service.GetTdbReferentSelectDatasByService("S1", "T3")).Select(s => s.DisplayName));
        // Only membre is offered as manager for S1; chef and admin are left out.
        Assert.Equal(["MEMBRE P"], (await service.GetManagerSelectDatasByService("S1", "A1", "T1")).Select(s => s.DisplayName));
        var toggleInfo = await service.GetCheckToggleInfo(t2.Id, "A1");
        Assert.Equal(("TDB2", "CHEF P", true), (toggleInfo.Code, toggleInfo.ManagerName, toggleInfo.ServiceEnabled));

        // Moving T2 to S2 clears the referent link that T3, still in S1, held to it.
        await service.AddOrUpdateTableauDeBord(new() { Id = t2.Id, Code = "TDB2", Name = "Plans", IdAgence = "A1", ServiceId = "S2" }, As("admin"));
        Assert.Null((await store.Dao.ListAllAsync<TableauDeBord>()).Single(t => t.Id == "T3").IdReferent);
        await service.DeleteTableauDeBord(t2.Id, As("admin"));
        // After the delete T1 and T3 remain.
        Assert.Equal(["T1", "T3"], (await service.ReadTableauxDeBord(new(), As("admin"))).Select(t => t.Id).Order());
    }

    [Fact]
    public async Task TableauDeBordService_disables_a_board_with_its_referents_users_and_manager()
    {
        using var store = await StoreWithChef();
        // T1 gets a manager, a board T2 that names it as referent, and a user link before it is
        // disabled.
        await store.Dao.UpdateAsync<TableauDeBord>(t => t.Id == "T1", t => t.IdManager = "chef");
        await store.Dao.AddAsync(new TableauDeBord { Id = "T2", Code = "TDB2", IdAgence = "A1", ServiceId = "S1", IdReferent = "T1", Enabled = true });
        await store.Dao.AddAsync(new UserTableauDeBordLink { IdUser = "admin", IdTableauDeBord = "T1", IdAgence = "A1" });

        // Disabling T1 clears its manager and T2's referent pointer, T2 itself stays enabled, and
        // T1's user link is deleted.
        await store.Get<TableauDeBordService>().ToggleEtat(false, "T1", "A1");

        var boards = await store.Dao.ListAllAsync<TableauDeBord>();
        Assert.Equal([("T1", false, null, null), ("T2", true, null, null)], boards.Select(t => (t.Id, t.Enabled, t.IdManager, t.IdReferent)).OrderBy(t => t.Id));
        Assert.Empty(await store.Dao.ListAllAsync<UserTableauDeBordLink>());
    }

    [Fact]
    public async Task TableauDeBordService_refuses_the_boards_that_break_its_rules()
    {
        using var store = await StoreWithChef();
        // The refusals below each rest on this setup: invite as a member of S1, chef heading S1
        // and managing T1, T2 having T1 as referent and carrying an affair number, and T9 in the
        // disabled service S9.
        await store.AddUser("invite", "A1", "S1");
        await store.Dao.UpdateAsync<TableauDeBord>(t => t.Id == "T1", t => t.IdManager = "chef");
        await store.Dao.AddAsync(new TableauDeBord { Id = "T2", Code = "TDB2", IdAgence = "A1", ServiceId = "S1", IdReferent = "T1" });
        await store.Dao.AddAsync(new NumeroAffaire { Numero = "NA", TableauDeBordId = "T2", AgenceId = "A1" });
        await store.Dao.AddAsync(new Service { Id = "S9", Name = "Arrêté", IdAgence = "A1" });
        await store.Dao.AddAsync(new TableauDeBord { Id = "T9", Code = "TDB9", IdAgence = "A1", ServiceId = "S9" });
        var service = store.Get<TableauDeBordService>();
        // Builds a new board in S1 of A1 with only the fields a given refusal needs, under the
        // named user.
        Task Add(string code, string? manager = null, string? referent = null, string user = "admin") =>
            service.AddOrUpdateTableauDeBord(new() { Code = code, IdAgence = "A1", ServiceId = "S1", ManagerId = manager, ReferentId = referent }, As(user));

        var refusals = new List<Exception>
        {
            await Assert.ThrowsAsync<InvalidOperationException>(() => Add("N1", manager: "admin")),
            await Assert.ThrowsAsync<InvalidOperationException>(() => Add("N2", manager: "chef")),
            await Assert.ThrowsAsync<InvalidOperationException>(() => Add("N3", referent: "T2")),
            await Assert.ThrowsAsync<InvalidOperationException>(() => Add("TDB1")),
            await Assert.ThrowsAsync<InvalidOperationException>(() => Add("N4", user: "invite")),
            await Assert.ThrowsAsync<InvalidOperationException>(() => service.AddOrUpdateTableauDeBord(new() { Id = "T2", Code = "TDB2", IdAgence = "A1", ServiceId = "S404" })),
            await Assert.ThrowsAsync<InvalidOperationException>(() => service.DeleteTableauDeBord("T1")),
            await Assert.ThrowsAsync<InvalidOperationException>(() => service.DeleteTableauDeBord("T2")),
            await Assert.ThrowsAsync<NotSupportedException>(() => service.ToggleEtat(true, "T9", "A1"))
        };

        // Nine distinct messages show that each refusal above comes from its own rule.
        Assert.Equal(9, refusals.Select(e => e.Message).Distinct().Count());
        // T1, T2 and T9 are all still there, so no refused call added or removed a board.
        Assert.Equal(3, (await store.Dao.ListAllAsync<TableauDeBord>()).Count);
    }

    [Fact]
    public async Task UserService_lists_the_boards_of_a_user_reads_users_and_updates_phone_and_role()
    {
        using var store = await StoreWithChef();
        await store.Dao.AddAsync(new Service { Id = "S2", Name = "Etudes", IdAgence = "A1", Enabled = true });
        // T2 to T6 give chef each kind of tie: T2 managed by him, T3 with T2 as referent, T4
        // linked to him, T5 with no tie, and T6 linked but disabled.
        await store.Dao.AddAsync(new List<TableauDeBord>
        {
            new() { Id = "T2", Code = "TDB2", IdAgence = "A1", ServiceId = "S2", IdManager = "chef", Enabled = true },
            new() { Id = "T3", Code = "TDB3", IdAgence = "A1", ServiceId = "S2", IdReferent = "T2", Enabled = true },
            new() { Id = "T4", Code = "TDB4", IdAgence = "A1", ServiceId = "S2", Enabled = true },
            new() { Id = "T5", Code = "TDB5", IdAgence = "A1", ServiceId = "S2", Enabled = true },
            new() { Id = "T6", Code = "TDB6", IdAgence = "A1", ServiceId = "S2" }
        });
        await store.Dao.AddAsync(new List<UserTableauDeBordLink>
        {
            new() { IdUser = "chef", IdTableauDeBord = "T4", IdAgence = "A1" },
            new() { IdUser = "chef", IdTableauDeBord = "T6", IdAgence = "A1" }
        });
        await store.AddUser("libre", "A1");
        // libre may edit his own phone; chef then gets AdministrateurAgence so the role update
        // below has a role to replace.
        await store.Dao.UpdateAsync<User>(u => u.Id == "libre", u => u.AllowPhoneEdit = true);
        await store.Grant<AdministrateurAgence>("chef", "A1");
        var service = store.Get<UserService>();

        var boards = await service.GetTableauDeBordByUser("chef", "A1");
        // The international form is stored in national form with pairs of digits: +33 6 12 34 56
        // 78 reads back as 06 12 34 56 78.
        await service.UpdateUserPhoneNumber("chef", "+33 6 12 34 56 78", "A1", As("admin"));
        await service.UpdateUserPhoneNumber("libre", "0612345678", "A1", As("admin"));
        await service.UpdateUserRole("chef", new ManagerPortail("A1"), As("admin"));

        // T1 comes through chef heading S1, T2 through his managing it, T3 through its referent T2
        // and T4 through his link; T5 has no tie and the disabled T6 is left out despite its link.
        Assert.Equal([("T1", true, false), ("T2", false, true), ("T3", false, false), ("T4", false, false)],
            boards.Select(b => (b.Id, b.EstChefService, b.EstManager)).OrderBy(b => b.Id));
        var users = await service.ReadUsers(new() { IdAgence = "A1", Ids = ["chef", "libre"] }, As("admin"));
        // libre's call stored no phone, and libre has no service.
        Assert.Equal([("chef", "06 12 34 56 78", "S1"), ("libre", null, null)], users.Select(u => (u.Id, u.PhoneNumber, u.IdService)).OrderBy(u => u.Id));
        // The role update replaced AdministrateurAgence instead of adding a second role.
        Assert.Equal("ManagerPortail", await Roles(store, "chef"));
    }

    [Fact]
    public async Task UserService_refuses_phone_and_role_updates_without_the_rights()
    {
        using var store = await StoreWithChef();
        await store.Grant<ManagerPortail>("chef", "A1");
        var service = store.Get<UserService>();

        // admin's rights do not reach A2, so updating a phone there is refused.
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => service.UpdateUserPhoneNumber("admin", "0612345678", "A2", As("admin")));
        // chef holds only ManagerPortail, which does not let him change roles.
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => service.UpdateUserRole("admin", new ManagerPortail("A1"), As("chef")));

        // Neither refused call changed admin's role or stored any phone.
        Assert.Equal("AdministrateurAgence", await Roles(store, "admin"));
        Assert.DoesNotContain(await store.Dao.ListAllAsync<User>(), u => u.PhoneNumber != null);
    }
}
