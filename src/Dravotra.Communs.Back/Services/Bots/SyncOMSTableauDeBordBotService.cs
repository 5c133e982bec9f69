/*
 * Background bot that pushes dashboards to OMS. Execute reads the last-success time kept by the
 * TimeSpanBotService base and forwards it to IGestionRoleDravotraService.SyncTableauxDeBordOMS,
 * which does the actual work.
 */
using Dravotra.Communs.Abstractions.IServices.Bots;
using Dravotra.Utilisateurs.Abstractions.IServices;
using BotWorker.Nabu;
using Nabu.Data;

namespace Dravotra.Communs.Back.Services.Bots;

public class SyncOMSTableauDeBordBotService : TimeSpanBotService, ISyncOMSTableauDeBordBotService
{
    private readonly IGestionRoleDravotraService _gestionRoleDravotraService;
    public SyncOMSTableauDeBordBotService(IDao dao, IGestionRoleDravotraService gestionRoleDravotraService) : base(dao)
    {
        _gestionRoleDravotraService = gestionRoleDravotraService;
    }

    protected override TimeSpan InitilWaitingTime => TimeSpan.FromMinutes(5);

    public override string DisplayName => "Synchronisation des tableaux de bords vers OMS";

    public override async Task Execute(CancellationToken stoppingToken)
    {
        // GetLastSucces must finish before the sync starts, because its result is the only
        // argument the sync call receives.
        DateTime lastSucces = await GetLastSucces();
        await _gestionRoleDravotraService.SyncTableauxDeBordOMS(lastSucces);
    }
}
