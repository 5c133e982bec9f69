/*
 * Background bot that pushes agencies to OMS. Each Execute gets the last-success time from its
 * TimeSpanBotService base and passes it to IGestionRoleDravotraService.SyncAgencesOMS, which does
 * the sync itself.
 */
using Dravotra.Communs.Abstractions.IServices.Bots;
using Dravotra.Utilisateurs.Abstractions.IServices;
using BotWorker.Nabu;
using Nabu.Data;

namespace Dravotra.Communs.Back.Services.Bots;

public class SyncOMSAgenciesBotService : TimeSpanBotService, ISyncOMSAgenciesBotService
{
    private readonly IGestionRoleDravotraService _gestionRoleDravotraService;
    public SyncOMSAgenciesBotService(IDao dao, IGestionRoleDravotraService gestionRoleDravotraService) : base(dao)
    {
        _gestionRoleDravotraService = gestionRoleDravotraService;
    }

    /// <summary>
    /// Five minutes, supplied to the base class through its InitilWaitingTime override.
    /// </summary>
    protected override TimeSpan InitilWaitingTime => TimeSpan.FromMinutes(5);

    public override string DisplayName => "Synchronisation des agences vers OMS";

    public override async Task Execute(CancellationToken stoppingToken)
    {
        DateTime lastSucces = await GetLastSucces();
        await _gestionRoleDravotraService.SyncAgencesOMS(lastSucces);
    }
}
