/*
 * Reads the most recent database update time from the repository into LastUpdate. Execute must run
 * before LastUpdate is read; otherwise it holds DateTime's default value.
 */
using DorneNia.Container;
using LorveTix.Repositories;
using System;

namespace DralaLix.WorkTasks
{
    [Service(typeof(GetLastDbUpdateTimeStampWorkTask))]
    public class GetLastDbUpdateTimeStampWorkTask : IWorkTask
    {
        private readonly IDatabaseUpdateRepository databaseUpdateRepository;

        public GetLastDbUpdateTimeStampWorkTask() { }
        public GetLastDbUpdateTimeStampWorkTask(IDatabaseUpdateRepository databaseUpdateRepository)
        {
            this.databaseUpdateRepository = databaseUpdateRepository;
        }

        public DateTime LastUpdate { get; private set; }

        public void Execute()
        {
            LastUpdate = databaseUpdateRepository.GetLatest();
        }
    }
}
