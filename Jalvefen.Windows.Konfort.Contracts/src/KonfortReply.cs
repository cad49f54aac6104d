/*
 * Base for replies that adds a result byte on top of the KonfortCommand fields. ResultOk is true
 * only for 0, so a reply carrying, for example, 0x03 counts as a failure.
 */
using Jalvefen.Windows.Konfort.Contracts.Enums;
using Jalvefen.Windows.Konfort.Contracts.Interfaces;

namespace Jalvefen.Windows.Konfort.Contracts
{
    public abstract class KonfortReply : KonfortCommand
    {
        public byte Result { get; private set; }

        public bool ResultOk { get { return Result == 0; } }

        public KonfortReply(byte result)
        {
            Result = result;
        }
    }
}
