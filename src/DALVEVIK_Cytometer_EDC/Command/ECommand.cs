/*
 * IDs of command sets and of the commands inside them. A set's OperateID and a command's numeric
 * CmdID both take these values; the command set file stores a command's CmdID as its number.
 */
namespace DALVEVIK_Cytometer_EDC.Command
{
    public enum ECommand
    {
        // Command sets
        DALVEVIK_COMMAND_PRIME = 1,
        DALVEVIK_COMMAND_INNERCLEAN = 2,
        DALVEVIK_COMMAND_DEEPCLEAN = 3,
        DALVEVIK_COMMAND_DISCARDVOLUME = 4,
        DALVEVIK_COMMAND_UNCODEDPRIME = 5,
        DALVEVIK_COMMAND_UNCODEDPRIME_20UL = 6,
        DALVEVIK_COMMAND_UNCODEDPRIME_250UL = 7,
        DALVEVIK_COMMAND_UNCODEDPRIME_1000UL = 8,
        DALVEVIK_COMMAND_UNCODEDPRIME_SAMPLEPORT_51UL = 9,
        DALVEVIK_COMMAND_UNCODEDPRIME_SAMPLEPORT_250UL = 10,
        DALVEVIK_COMMAND_FLUIDIC_MODULE_SELF_CHECKING_SIX_STEPS = 11,
        DALVEVIK_COMMAND_FLUIDIC_MODULE_SELF_CHECKING_FIVE_STEPS = 12,

        // Commands
        DALVEVIK_COMMAND_DelayOffset = 101,
        DALVEVIK_COMMAND_BubbleCheckMode = 102,
        DALVEVIK_COMMAND_WaitMoment = 103,
        DALVEVIK_COMMAND_WashPPRun = 104,
        DALVEVIK_COMMAND_WashPPReverse = 105,
        DALVEVIK_COMMAND_WashPPAcquiring = 106,
        DALVEVIK_COMMAND_WashPPWaiting = 107,
        DALVEVIK_COMMAND_WashPPDraining = 108,
    }
}
