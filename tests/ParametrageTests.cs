/*
 * Tests the reference-data services (affair numbers, account numbers, postes, contract types,
 * clients) and the generic create and read services against a fresh Store per test. Each test adds
 * rows, reads them back through the service's own list, page and edit-data calls, then deletes
 * where the service allows. Rights come from the principal given by As: admin acts on agency A1,
 * while refusals are checked for a user without rights, a null principal and another agency.
 */
using BlazorParameter.Commons.Interfaces;
using Dravotra.Communs.Back.Services;
using Dravotra.Communs.Models.Dto.Clients;
using Dravotra.Communs.Models.Dto.NumeroAffaires;
using Dravotra.Communs.Models.Dto.NumeroComptes;
using Dravotra.Communs.Models.Dto.Poste;
using Dravotra.Communs.Models.Dto.Services;
using Dravotra.Communs.Models.Dto.TypeDeContrat;
using Dravotra.Communs.Models.Dto.Users;
using Dravotra.Communs.Models.Entities;
using Dravotra.Utilisateurs.Models.Entities;
using Kelpie.Abstractions.Exceptions;
using Kelpie.Abstractions.Interfaces;
using Nabu.Data.Extents;
using static Dravotra.Communs.Back.Tests.Store;

namespace Dravotra.Communs.Back.Tests;

public class ParametrageTests
{
    /// <summary>
    /// Creates one affair number per argument with the number as id, description D plus its index
    /// and creation on 1 March 2026 plus its index: AB-1 on the 1st, AB-2 the 2nd, XY-3 the 3rd,
    /// AB-4 the 4th.
    /// </summary>
    private static Task AddNumeros(Store store, params string[] numeros) =>
        store.Dao.AddAsync(numeros.Select((n, i) => new NumeroAffaire
        {
            Id = n, Numero = n, Description = $"D{i}", AgenceId = "A1", IdentifiantCreateur = "admin", TableauDeBordId = "T1", Creation = new DateTime(2026, 3, i + 1)
        }).ToList());

    [Fact]
    public async Task NumeroAffaireV2_reads_one_and_a_sorted_page_of_the_matching_numbers()
    {
        using var store = new Store();
        await AddNumeros(store, "AB-1", "AB-2", "XY-3", "AB-4");
        var service = store.Get<GestionNumeroAffaireV2Service>();

        var one = await ((IKelpieRead<NumeroAffaireSynKroDataDto>)service).Read("XY-3", As("admin"), default);
        // The search " ab" finds the three AB numbers, so it is trimmed and ignores case; by
        // creation descending they are AB-4, AB-2, AB-1, and skipping one with a page of two
        // leaves AB-2 then AB-1, while Total still counts all three.
        var page = await ((IKelpieRead<NumeroAffaireDto, NumeroAffaireKelpieFilter>)service).Read(
            new() { Search = " ab", Skip = 1, PageSize = 2, OrderedBy = nameof(NumeroAffaireDto.Creation), IsOrderByDescending = true }, As("admin"), default);

        Assert.Equal(("XY-3", "D2", "A1", "admin"), (one.Numero, one.Description, one.AgenceId, one.IdentifiantCreateur));
        Assert.Equal(3, page.Total);
        // Creation comes back as a dd/MM/yyyy string.
        Assert.Equal([("AB-2", "02/03/2026"), ("AB-1", "01/03/2026")], page.Datas.Select(d => (d.Numero, d.Creation)));
        await store.AddUser("invite", "A1");
        // invite belongs to A1 but lacks the right, and this reader refuses with its own
        // UnauthorizedKelpieException.
        await Assert.ThrowsAsync<UnauthorizedKelpieException>(() => ((IKelpieRead<NumeroAffaireSynKroDataDto>)service).Read("XY-3", As("invite"), default));
    }

    [Fact]
    public async Task GestionNumeroAffaire_adds_updates_lists_and_deletes()
    {
        using var store = new Store();
        // S0 is disabled and stays out of the service choices, which give only S1.
        await store.Dao.AddAsync(new Service { Id = "S0", Name = "Arrêté", IdAgence = "A1" });
        var service = store.Get<GestionNumeroAffaireService>();

        var admin = As("admin");
        var added = await service.AddOrUpdateNumeroAffaire(new() { Numero = "NA-1", Description = "Pont", AgenceId = "A1", TableauDeBordId = "T1" }, admin);
        await service.AddExternalNumeroAffaire(new() { Numero = "NA-2", AgenceId = "A1", TableauDeBordId = "T1" }, admin);
        var id = (await service.ReadNumeroAffaires(new(), admin)).Single(n => n.Numero == "NA-1").Id;
        // Edit data read by id is changed and sent back to the same add-or-update call, which
        // updates because it carries the id.
        var edit = await service.GetNumeroAffaireEditData(id, admin);
        edit.Description = "Viaduc";

        Assert.True(added.Succeed);
        Assert.True((await service.AddOrUpdateNumeroAffaire(edit, admin)).Succeed);
        Assert.Equal("Viaduc", (await service.ReadNumeroAffaires(new() { Ids = [id] }, admin)).Single().Description);
        await service.DeleteNumeroAffaire(id, admin);
        // After deleting NA-1 only the external NA-2 remains, shown with the code of its board T1.
        var page = await service.GetApiPanigationContainer(new() { PageSize = 10 });
        Assert.Equal((1, "NA-2", "TDB1"), (page.Total, page.Datas.Single().Numero, page.Datas.Single().CodeTableauDeBord));
        // An unknown id gives an empty edit object with a null Id rather than null.
        Assert.Null((await service.GetNumeroAffaireEditData("inconnu", As("admin"))).Id);
        Assert.Equal(["S1"], (await service.GetServiceSelectDatasByAgence("A1")).Select(s => s.Value));
        // The board choice carries its service id as Metadata.
        Assert.Equal(("T1", "S1"), (await service.GetTdbSelectDatasByAgence("A1")).Select(t => (t.Value, t.Metadata)).Single());
    }

    [Fact]
    public async Task GestionNumeroCompte_adds_lists_reads_and_deletes()
    {
        using var store = new Store();
        await store.Dao.AddAsync(new Service { Id = "S0", Name = "Arrêté", IdAgence = "A1" });
        var service = store.Get<GestionNumeroCompteService>();
        var admin = As("admin");

        // Both adds work from empty DTOs, so the two returned ids are what tells the rows apart.
        await service.AddOrUpdateNumeroDeCompte(new(), admin);
        await service.AddExternalNumeroDeCompte(new(), admin);
        var ids = (await service.ReadNumeroComptes(new(), admin)).Select(n => n.Id).ToList();
        // Round trip: the first row's edit data is saved back unchanged.
        await service.AddOrUpdateNumeroDeCompte(await service.GetNumeroCompteEditData(ids[0], admin), admin);
        await service.DeleteNumeroCompte(ids[0], admin);

        Assert.Equal(2, ids.Count);
        var page = await service.GetApiPanigationContainer(new() { PageSize = 10 });
        Assert.Equal((1, ids[1]), (page.Total, page.Datas.Single().Id));
        Assert.Null((await service.GetNumeroCompteEditData(ids[0], admin)).Id);
        // Here the disabled S0 is listed next to Travaux, sorted by name, unlike the affair-number
        // choices.
        Assert.Equal(["Arrêté", "Travaux"], (await service.GetServiceSelectDatasByAgence("A1")).Select(s => s.DisplayName));
        Assert.Equal(["Chantiers"], (await service.GetTdbSelectDatasByAgence("A1")).Select(s => s.DisplayName));
        await store.AddUser("invite", "A1");
        // Without the right, both adds throw InvalidOperationException.
        await Assert.ThrowsAsync<InvalidOperationException>(() => service.AddOrUpdateNumeroDeCompte(new(), As("invite")));
        await Assert.ThrowsAsync<InvalidOperationException>(() => service.AddExternalNumeroDeCompte(new(), As("invite")));
    }

    [Fact]
    public async Task ReadPostes_returns_the_postes_of_the_filter()
    {
        using var store = new Store();
        await store.Dao.AddAsync(new List<Poste> { new() { Id = "P1" }, new() { Id = "P2" } });

        // Only rows whose id is in the filter's Ids come back; the contract-type test below checks
        // the same for TypeContrat.
        var postes = await store.Get<PosteService>().ReadPostes(new() { Ids = ["P2"] }, As("admin"));

        Assert.Equal(["P2"], postes.Select(p => p.Id));
    }

    [Fact]
    public async Task ReadTypeContrats_returns_the_types_of_the_filter()
    {
        using var store = new Store();
        await store.Dao.AddAsync(new List<TypeContrat> { new() { Id = "CDI" }, new() { Id = "CDD" } });

        var types = await store.Get<TypeDeContratService>().ReadTypeContrats(new() { Ids = ["CDD"] }, As("admin"));

        Assert.Equal(["CDD"], types.Select(t => t.Id));
    }

    [Fact]
    public async Task GestionClient_adds_with_the_creator_pages_gets_and_deletes()
    {
        using var store = new Store();
        var service = store.Get<GestionClientService>();
        var admin = As("admin");

        await service.AddOrUpdateClient(new(), "A1", admin);
        await service.AddOrUpdateClient(new(), "A1", admin);
        // A page size of 1 returns one client while Total counts both; Createur is the display
        // name of the principal who added it.
        var page = await service.GetApiPanigationContainer(new() { PageSize = 1 }, admin);
        var id = page.Datas.Single().Id;
        // Saving the fetched client back runs the update path before the delete.
        await service.AddOrUpdateClient(await service.GetClient(id, "A1", admin), "A1", admin);
        await service.DeleteClient(id, "A1", admin);

        Assert.Equal((2, "ADMIN P"), (page.Total, page.Datas.Single().Createur));
        // A deleted client comes back as an object with a null Id.
        Assert.Null((await service.GetClient(id, "A1", admin)).Id);
        Assert.Single(await service.ReadClients(new(), admin));
    }

    [Fact]
    public async Task CreateService_adds_the_entity_under_the_right_and_returns_store_errors()
    {
        using var store = new Store();
        var service = store.Get<ICreateService<ServiceFormData, Service>>();

        var created = await service.Create(new() { Name = "Etudes", IdAgence = "A1" }, As("admin"));
        // Reusing the id S1 of the existing service fails in the store; Create reports it through
        // Succeed false instead of throwing, and nothing is added.
        var failed = await service.Create(new() { Id = "S1", Name = "Doublon", IdAgence = "A1" }, As("admin"));

        Assert.True(created.Succeed);
        Assert.False(failed.Succeed);
        Assert.Equal(["Etudes", "Travaux"], (await store.Dao.ListAllAsync<Service>()).Select(s => s.Name).Order());
    }

    [Fact]
    public async Task ReadService_reads_and_counts_the_rows_of_the_authorized_agencies()
    {
        using var store = new Store();
        await store.Dao.AddAsync(new Service { Id = "S9", Name = "Sud", IdAgence = "A2" });
        await store.AddUser("chef", "A2", "S9");
        var services = store.Get<IReadService<ServiceReadData, Service, ServiceFilter>>();
        var users = store.Get<IReadService<UserReadData, User, UserFilter>>();

        // admin only reaches A1, so S9 of A2 is neither read nor counted.
        var read = await services.Read(new(), As("admin"));
        var total = await services.Total(new(), As("admin"));
        // With A2 given as both filters, admin is listed as inactive with no service and chef as
        // active in S9.
        var withContext = await users.Read(new UserFilter { IdAgence = "A2" }, new UserFilter { IdAgence = "A2" }, As("admin"));

        Assert.Equal(["S1"], read.Select(s => s.Id));
        Assert.Equal(1, total);
        Assert.Equal([("admin", false, null), ("chef", true, "S9")], withContext.Select(u => (u.Identifiant, u.Actif, u.IdService)).Order());
    }

    [Theory]
    [InlineData(null, "A1")]
    [InlineData("invite", "A1")]
    [InlineData("admin", "A2")]
    public async Task Create_and_read_are_refused_without_the_right_on_the_agency(string? identifiant, string agence)
    {
        using var store = new Store();
        await store.AddUser("invite", "A1");
        await store.Dao.AddAsync(new Service { Id = "S9", Name = "Sud", IdAgence = "A2" });
        // The three cases: no principal, invite without rights on A1, and admin acting on A2.
        var principal = identifiant == null ? null : As(identifiant);

        var result = await store.Get<ICreateService<ServiceFormData, Service>>().Create(new() { Name = "Etudes", IdAgence = agence }, principal);
        // The read task is kept unawaited so the check below can await either its exception or its
        // result.
        var read = store.Get<IReadService<ServiceReadData, Service, ServiceFilter>>().Read(new() { Ids = ["S9"] }, principal);

        // Create reports the refusal through the result's Exception instead of throwing; the count
        // of 2, S1 and S9, shows nothing was added.
        Assert.IsType<UnauthorizedAccessException>(result.Exception);
        Assert.Equal(2, (await store.Dao.ListAllAsync<Service>()).Count);
        // Only a null principal makes the read throw; a principal without the right just gets no
        // rows.
        if (identifiant == null) await Assert.ThrowsAsync<UnauthorizedAccessException>(() => read);
        else Assert.Empty(await read);
    }
}
