/*
 * Finds the wash pump commands of a command set. Each method takes the first command in list order
 * whose CmdType.CmdID matches, fills its ref arguments (null where nothing matched) and returns
 * true only when every command asked for was found. CmdType must be set on every command first.
 */
using System.Collections.Generic;

namespace DALVEVIK_Cytometer_EDC.Command
{
    public static class DALVEVIK_CommandList_Utilities
    {
        public static bool GetWashPPCmdsFromFluidicModuleSelfChecking
        (
            List<DALVEVIK_Command> listCommand,
            ref DALVEVIK_Command cmdWashPPAcquiring,
            ref DALVEVIK_Command cmdWashPPWaiting,
            ref DALVEVIK_Command cmdWashPPDraining
        )
        {
            cmdWashPPAcquiring = FindCommand(listCommand, ECommand.DALVEVIK_COMMAND_WashPPAcquiring);
            cmdWashPPWaiting = FindCommand(listCommand, ECommand.DALVEVIK_COMMAND_WashPPWaiting);
            cmdWashPPDraining = FindCommand(listCommand, ECommand.DALVEVIK_COMMAND_WashPPDraining);
            return cmdWashPPAcquiring != null && cmdWashPPWaiting != null && cmdWashPPDraining != null;
        }

        public static bool GetPrimeWashPPRunAndReverseCommandInFluidicModuleSelfChecking
        (
            DALVEVIK_CommandList cmdList,
            ref DALVEVIK_Command cmdWashPPRun,
            ref DALVEVIK_Command cmdWashPPReverse
        )
        {
            return GetWashPPRunAndReverseCommandInPrime(cmdList, ref cmdWashPPRun, ref cmdWashPPReverse);
        }

        public static bool GetWashPPRunAndReverseCommandInPrime
        (
            DALVEVIK_CommandList cmdList,
            ref DALVEVIK_Command cmdWashPPRun,
            ref DALVEVIK_Command cmdWashPPReverse
        )
        {
            cmdWashPPRun = FindCommand(cmdList.ListCommand, ECommand.DALVEVIK_COMMAND_WashPPRun);
            cmdWashPPReverse = FindCommand(cmdList.ListCommand, ECommand.DALVEVIK_COMMAND_WashPPReverse);
            return cmdWashPPRun != null && cmdWashPPReverse != null;
        }

        private static DALVEVIK_Command FindCommand(List<DALVEVIK_Command> listCommand, ECommand cmdID)
        {
            return listCommand.Find(cmd => cmd.CmdType.CmdID == cmdID);
        }
    }
}
