/*
 * Example: the start-up check that the control software makes, run on the application folder
 * given as the only argument.
 */
using System;
using System.IO;
using DalbeVel;

namespace ConfigCheck
{
    public class Program
    {
        public static void Main(string[] args)
        {
            Directory.SetCurrentDirectory(args[0]);
            DALVEVIK_MergeLog.IsNeedLog = true;

            IConfigChecker checker = new DALVEVIK_ConfigChecker();
            bool isMatch = checker.IsMatch();
            Console.WriteLine("IsMatch: " + isMatch);
            Console.WriteLine("CommandIsMatch: " + checker.CommandIsMatch);
            Console.WriteLine("DeviceConfigIsMatch: " + checker.DeviceConfigIsMatch);
            if (!isMatch)
            {
                checker.Upgrade();
                Console.WriteLine("IsMatch after Upgrade: " + checker.IsMatch());
            }
        }
    }
}
