/*
 * Three bot contracts, for agencies, dashboards and users, each exposing a display name and an
 * Execute method taking a stopping token.
 */
namespace Dravotra.Communs.Abstractions.IServices.Bots;

public interface ISyncOMSAgenciesBotService
{
    string DisplayName { get; }
    Task Execute(CancellationToken stoppingToken);
}

public interface ISyncOMSTableauDeBordBotService
{
    string DisplayName { get; }
    Task Execute(CancellationToken stoppingToken);
}

public interface ISyncOMSUsersBotService
{
    string DisplayName { get; }
    Task Execute(CancellationToken stoppingToken);
}
