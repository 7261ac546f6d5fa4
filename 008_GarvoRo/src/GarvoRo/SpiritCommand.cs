/*
 * Pairs a command kind with the ink drawing attributes it uses.
 */
using System.Windows.Ink;
namespace GarvoRo
{
    internal class SpiritCommand
    {
        // 命令类型
        public SpiritCommands command;
        public DrawingAttributes drawingAttributes;

    }
}
