/*
 * Implements IAskMapper by returning a new, default AskType on every call; the askData list is
 * never read.
 */
using System.Collections.Generic;
using JALLELIX.Common.Interfaces;
using JALLELIX.Common.Types.Ask;

namespace JALLELIX.Connectors.Format_2_0_Spec.FieldMappers
{
    public class AskMapper : IAskMapper
    {
        public AskType MapAskFields(List<object> askData)
        {
            return new AskType();
        }
    }
}
