/*
 * The installer's entry point: runs the one stage that the arguments name. The arguments are the
 * upgrader's list in its own order: stage (Pre, Post or Update), install path, backup folder name,
 * temp folder name, command set file name, configuration folder name, exe config file name.
 */
using System.Collections.Generic;

namespace DalbeVel
{
    public class Program
    {
        public static void Main(string[] args)
        {
            DALVEVIK_MergeLog.IsNeedLog = true;
            new DALVEVIK_ConfigurationUpgrader(new List<string>(args)).ExecuteUpdate();
        }
    }
}
