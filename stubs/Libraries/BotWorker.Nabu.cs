// Stand-in for the BotWorker.Nabu library: a background bot that runs at a fixed interval and
// records each successful run in the Nabu store.
using Microsoft.Extensions.Hosting;
using Nabu.Data;
using Nabu.Data.Models;
using Nabu.Data.Querying;

namespace BotWorker.Nabu
{
    public class BotExecution : Entity
    {
        public string Bot { get; set; } = "";
        public DateTime Succes { get; set; }
    }

    public abstract class TimeSpanBotService(IDao dao) : BackgroundService
    {
        protected abstract TimeSpan InitilWaitingTime { get; }

        protected virtual TimeSpan Interval => InitilWaitingTime;

        public abstract string DisplayName { get; }

        public abstract Task Execute(CancellationToken stoppingToken);

        /// <summary>Time of the bot's last successful run; the earliest date when there is none.</summary>
        protected async Task<DateTime> GetLastSucces()
        {
            var bot = GetType().FullName;
            var last = new Specification<BotExecution> { Criteria = e => e.Bot == bot }.OrderBy(e => e.Succes, true);
            return await dao.SelectFirstOrDefaultAsync(last, e => (DateTime?)e.Succes) ?? DateTime.MinValue;
        }

        /// <summary>Runs the bot once and records its start as a success when it ends without error.</summary>
        public async Task RunOnce(CancellationToken stoppingToken = default)
        {
            var start = DateTime.UtcNow;
            await Execute(stoppingToken);
            await dao.AddAsync(new BotExecution { Bot = GetType().FullName!, Succes = start });
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            await Task.Delay(InitilWaitingTime, stoppingToken);
            using var timer = new PeriodicTimer(Interval);
            do
            {
                await RunOnce(stoppingToken);
            }
            while (await timer.WaitForNextTickAsync(stoppingToken));
        }
    }
}
