using DorneNia.Container;
using LorveTix.Services;

namespace DralaLix.WorkTasks
{
    /// <summary>
    /// Registered under its concrete type so WorkManager can resolve it from the type of the
    /// caller's argument object.
    /// </summary>
    [Service(typeof (CheckForRootPasswordWorkTask))]
    public class CheckForRootPasswordWorkTask : IWorkTask
    {
        private readonly IRootPassword rootPassword;

        /// <summary>
        /// Output: check result 
        /// </summary>
        public bool RootPasswordExist { get; set; }

        /// <summary>
        /// Parameterless constructor lets a caller build an argument-only instance; Execute would
        /// fail on it because no dependencies are set.
        /// </summary>
        public CheckForRootPasswordWorkTask()
        {
        }

        /// <summary>
        /// Dependency injection enabled constructor
        /// </summary>
        /// <param name="rootPassword"></param>
        public CheckForRootPasswordWorkTask(IRootPassword rootPassword)
        {            
            this.rootPassword = rootPassword;
        }

        /// <summary>
        /// Executes the task
        /// </summary>
        public void Execute()
        {
            //check if a root password is available
            RootPasswordExist = rootPassword.HasPassword();           
        }
    }
}
