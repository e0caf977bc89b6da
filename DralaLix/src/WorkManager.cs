/*
 * Runs a work task for a caller. The caller passes an instance of the task type filled with
 * inputs. Execute resolves a fresh instance of the same runtime type from the Windsor container,
 * copies the caller's public properties onto it, runs it inside a database transaction, and copies
 * the public properties back so the outputs reach the caller's object. The caller's instance only
 * carries data; the resolved instance keeps its injected dependencies in private fields, which the
 * property copy never touches.
 */
using System;
using System.Management.Instrumentation;
using System.Reflection;
using Castle.MicroKernel.Lifestyle;
using Castle.Windsor;
using DorneNia.Container;
using LorveTix.DataContext;
using log4net;

namespace DralaLix
{
    /// <summary>
    /// The entry point for the backend server
    /// </summary>
    [Service(typeof (IWorkManager))]
    public class WorkManager : IWorkManager
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private readonly IWindsorContainer container;

        /// <summary>
        /// Dependency injection enabled constructor
        /// </summary>
        /// <param name="container"></param>
        public WorkManager(IWindsorContainer container)
        {
            this.container = container;
        }

        /// <summary>
        /// Executes/process a task
        /// </summary>
        /// <typeparam name="T">The task type</typeparam>
        /// <param name="worktask">The task definition with input arguments for the task</param>
        /// <returns>The task definition parsed as the generic type</returns>
        public T Execute<T>(T worktask) where T : class
        {
            try
            {
                Logger.Debug("Executing task: " + worktask.GetType().Name);
                // Components registered with a scoped lifestyle are shared only within this one
                // call.
                using (container.BeginScope())
                {
                    var workTask = container.Resolve(worktask.GetType()) as IWorkTask;

                    // The type resolved but does not implement IWorkTask, so it cannot be run.
                    if (workTask == null)
                    {
                        throw new InstanceNotFoundException(
                            string.Format("The task {0} can not be resolved", worktask.GetType().Name));
                    }

                    var dbcontext = container.Resolve<IIxnebexContext>();
                    using (dbcontext.BeginTransaction())
                    {
                        //Grab the argument from the callers
                        try
                        {
                            // The (T) casts hold because the task was resolved by worktask's
                            // runtime type. SaveChanges and the commit run only after copy-in,
                            // Execute and copy-out all succeed. Any exception rolls back first, is
                            // logged here and again by the outer catch, and is then rethrown.
                            CopyProperties(worktask, (T) workTask);
                            workTask.Execute();
                            CopyProperties((T) workTask, worktask);
                            dbcontext.SaveChanges();
                            dbcontext.CommitTrancaction();
                        }
                        catch (Exception x)
                        {
                            dbcontext.RolleBackTransaction();
                            Logger.Error("Unexpected error when handling task", x);
                            throw; //re-throw
                        }
                    }
                    container.Release(workTask);
                    container.Release(dbcontext);
                }
                return worktask;
            }
            catch (Exception x)
            {
                Logger.Error("Unexpected error when handling task", x);
                throw; //re-throw
            }
        }

        /// <summary>
        /// Sets every public property of fromObj's runtime type onto the same-named property of
        /// toObj. In Execute both objects share one runtime type, so each lookup finds a match. A
        /// property without a public setter would make SetValue throw.
        /// </summary>
        private static void CopyProperties<T>(T fromObj, T toObj) where T : class
        {
            var fromObjType = fromObj.GetType();
            var fromProperties = fromObjType.GetProperties();
            foreach (var prop in fromProperties)
            {
                // copy..
                toObj.GetType().GetProperty(prop.Name).SetValue(toObj, prop.GetValue(fromObj));
            }
        }
    }
}
