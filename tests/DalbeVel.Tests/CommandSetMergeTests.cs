/*
 * Which command set values the merge carries from the old file into the new one.
 */
using System.IO;
using DALVEVIK_Cytometer_EDC.Command;
using Xunit;
using static DalbeVel.Tests.TestFiles;

namespace DalbeVel.Tests
{
    /// <summary>
    /// Runs the Update stage on an old and a shipped command set file and checks, value by value,
    /// what the merged file keeps.
    /// </summary>
    public class CommandSetMergeTests
    {
        [Fact]
        public void CarriesTheListedValuesAndSelfCheckingDelays()
        {
            string install = NewFolder();
            // The old file's self-checking switch and its two deltas, 81 and 82, are expected to
            // reach the merged file, as the last three asserts check.
            var old = new DALVEVIK_OperateManage
            {
                Version = "1",
                IsFluidicModuleSelfCheckingEnabled = true,
                FluidicModuleSelfChecking_WashPPReverseDelta_Prime_ms = 81,
                FluidicModuleSelfChecking_WashPPRunDelta_Prime_And_DeepClean_ms = 82,
            };
            // Two DelayOffset commands keyed by their first parameter, 1 with delay 11 and 2 with
            // delay 22; the PRIME run and reverse delays 31 and 32 are the ones expected to land
            // in the six-step self-checking set.
            old.ListOperate.Add(Set(ECommand.DALVEVIK_COMMAND_PRIME,
                Cmd(ECommand.DALVEVIK_COMMAND_DelayOffset, 11, 1), Cmd(ECommand.DALVEVIK_COMMAND_DelayOffset, 22, 2),
                Cmd(ECommand.DALVEVIK_COMMAND_WashPPRun, 31), Cmd(ECommand.DALVEVIK_COMMAND_WashPPReverse, 32)));
            // The old file has only the plain UNCODEDPRIME set, while the shipped file has a 250UL
            // set instead, which exercises the fallback checked below.
            old.ListOperate.Add(Set(ECommand.DALVEVIK_COMMAND_UNCODEDPRIME,
                Cmd(ECommand.DALVEVIK_COMMAND_BubbleCheckMode, 0, 3, 44), Cmd(ECommand.DALVEVIK_COMMAND_WaitMoment, 0, 55)));
            // Two BubbleCheckMode entries keyed 3 and 16, with 99 and 66 in their second
            // parameter; only the 66 is expected to survive.
            old.ListOperate.Add(Set(ECommand.DALVEVIK_COMMAND_UNCODEDPRIME_SAMPLEPORT_51UL,
                Cmd(ECommand.DALVEVIK_COMMAND_BubbleCheckMode, 0, 3, 99), Cmd(ECommand.DALVEVIK_COMMAND_BubbleCheckMode, 0, 16, 66)));
            old.ListOperate.Add(Set(ECommand.DALVEVIK_COMMAND_FLUIDIC_MODULE_SELF_CHECKING_SIX_STEPS,
                Cmd(ECommand.DALVEVIK_COMMAND_WashPPAcquiring, 71), Cmd(ECommand.DALVEVIK_COMMAND_WashPPWaiting, 72), Cmd(ECommand.DALVEVIK_COMMAND_WashPPDraining, 73)));
            // Old delays 74 to 76 differ from the shipped 5s, so the five-step check at the end
            // shows that none of them is carried over.
            old.ListOperate.Add(Set(ECommand.DALVEVIK_COMMAND_FLUIDIC_MODULE_SELF_CHECKING_FIVE_STEPS,
                Cmd(ECommand.DALVEVIK_COMMAND_WashPPAcquiring, 74), Cmd(ECommand.DALVEVIK_COMMAND_WashPPWaiting, 75), Cmd(ECommand.DALVEVIK_COMMAND_WashPPDraining, 76)));
            // The old file goes in the install folder and the shipped one in its Temp subfolder;
            // the merge result is read back from the install folder.
            old.Save(Path.Combine(install, CommandFile));
            // Every value the merge may carry is zero in the shipped file, so any nonzero value in
            // the result traces back to the old file.
            WriteCommandSet(Path.Combine(install, "Temp", CommandFile), "2",
                Set(ECommand.DALVEVIK_COMMAND_PRIME,
                    Cmd(ECommand.DALVEVIK_COMMAND_DelayOffset, 0, 2), Cmd(ECommand.DALVEVIK_COMMAND_DelayOffset, 0, 1)),
                Set(ECommand.DALVEVIK_COMMAND_UNCODEDPRIME_250UL,
                    Cmd(ECommand.DALVEVIK_COMMAND_BubbleCheckMode, 0, 3, 0), Cmd(ECommand.DALVEVIK_COMMAND_WaitMoment, 0, 0)),
                Set(ECommand.DALVEVIK_COMMAND_UNCODEDPRIME_SAMPLEPORT_51UL,
                    Cmd(ECommand.DALVEVIK_COMMAND_BubbleCheckMode, 0, 3, 0), Cmd(ECommand.DALVEVIK_COMMAND_BubbleCheckMode, 0, 16, 0)),
                Set(ECommand.DALVEVIK_COMMAND_FLUIDIC_MODULE_SELF_CHECKING_SIX_STEPS,
                    Cmd(ECommand.DALVEVIK_COMMAND_WashPPAcquiring, 0), Cmd(ECommand.DALVEVIK_COMMAND_WashPPWaiting, 0), Cmd(ECommand.DALVEVIK_COMMAND_WashPPDraining, 0),
                    Cmd(ECommand.DALVEVIK_COMMAND_WashPPRun, 0), Cmd(ECommand.DALVEVIK_COMMAND_WashPPReverse, 0)),
                Set(ECommand.DALVEVIK_COMMAND_FLUIDIC_MODULE_SELF_CHECKING_FIVE_STEPS,
                    Cmd(ECommand.DALVEVIK_COMMAND_WashPPAcquiring, 5), Cmd(ECommand.DALVEVIK_COMMAND_WashPPWaiting, 5), Cmd(ECommand.DALVEVIK_COMMAND_WashPPDraining, 5)));

            // Runs the merge of the two files through the installer's Update stage.
            RunStage("Update", install);

            // Traced for the next two asserts: the shipped PRIME set lists parameter 2 first and
            // parameter 1 second, so position 0 takes 22 from the old parameter-2 command and
            // position 1 takes 11.
            DALVEVIK_OperateManage merged = ReadCommandSet(Path.Combine(install, CommandFile));
            // DelayOffset delays are told apart by their first parameter, not their order.
            Assert.Equal(22, Find(merged, ECommand.DALVEVIK_COMMAND_PRIME, ECommand.DALVEVIK_COMMAND_DelayOffset, 0).CmdDelay);
            Assert.Equal(11, Find(merged, ECommand.DALVEVIK_COMMAND_PRIME, ECommand.DALVEVIK_COMMAND_DelayOffset, 1).CmdDelay);
            // With no old 250UL set, its values come from the old plain UNCODEDPRIME set.
            Assert.Equal(new[] { 3, 44 }, Find(merged, ECommand.DALVEVIK_COMMAND_UNCODEDPRIME_250UL, ECommand.DALVEVIK_COMMAND_BubbleCheckMode).ListPara);
            Assert.Equal(new[] { 55 }, Find(merged, ECommand.DALVEVIK_COMMAND_UNCODEDPRIME_250UL, ECommand.DALVEVIK_COMMAND_WaitMoment).ListPara);
            // The 51UL sample port entry is keyed by 16; its BubbleCheckMode keyed by 3 keeps the new value.
            Assert.Equal(new[] { 3, 0 }, Find(merged, ECommand.DALVEVIK_COMMAND_UNCODEDPRIME_SAMPLEPORT_51UL, ECommand.DALVEVIK_COMMAND_BubbleCheckMode, 0).ListPara);
            // Position 1 is the entry keyed 16, so it takes 66 from the old entry with that key;
            // position 0 keeps its shipped 0 rather than the old 99.
            Assert.Equal(new[] { 16, 66 }, Find(merged, ECommand.DALVEVIK_COMMAND_UNCODEDPRIME_SAMPLEPORT_51UL, ECommand.DALVEVIK_COMMAND_BubbleCheckMode, 1).ListPara);
            // Self-checking wash pump delays: acquiring, waiting and draining from the old self-checking
            // set, run and reverse from the old PRIME set.
            Assert.Equal(new[] { 71, 72, 73, 31, 32 }, merged.GetOperate(ECommand.DALVEVIK_COMMAND_FLUIDIC_MODULE_SELF_CHECKING_SIX_STEPS).CmdList.ListCommand.ConvertAll(c => c.CmdDelay));
            // A set without run and reverse commands is left as shipped.
            Assert.Equal(new[] { 5, 5, 5 }, merged.GetOperate(ECommand.DALVEVIK_COMMAND_FLUIDIC_MODULE_SELF_CHECKING_FIVE_STEPS).CmdList.ListCommand.ConvertAll(c => c.CmdDelay));
            Assert.True(merged.IsFluidicModuleSelfCheckingEnabled);
            Assert.Equal(81, merged.FluidicModuleSelfChecking_WashPPReverseDelta_Prime_ms);
            Assert.Equal(82, merged.FluidicModuleSelfChecking_WashPPRunDelta_Prime_And_DeepClean_ms);
        }
    }
}
