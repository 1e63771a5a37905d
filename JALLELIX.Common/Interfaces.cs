/*
 * Contracts that a connector plug-in assembly implements; JallelixConnectorService finds and
 * creates the implementations by reflection.
 */
using System.Collections.Generic;
using JALLELIX.Common.Types;
using JALLELIX.Common.Types.Ask;
using JALLELIX.Common.Types.Orders;

namespace JALLELIX.Common.Interfaces
{
    public interface IJallelixConnector
    {
        string Version { get; }
        ConnectorFeatures Features { get; }
    }

    public interface IFieldMapper
    {
        /// <summary>
        /// Export passes the same dictionary to each mapper in turn, and it writes one file per key
        /// that matches an export kind.
        /// </summary>
        void MapJallelixFields(ref Dictionary<string, List<object>> exportedData);
        ExportSettingsType ExportSettings { set; }
    }

    public interface IAskMapper
    {
        AskType MapAskFields(List<object> askData);
    }

    public interface IOrderMapper
    {
        ZamowienieType MapOrderFields(List<object> orderData);
    }

    public interface IOrderMapperMobile
    {
        ZamowienieTypeMobile MapOrderFieldsMobile(List<object> orderDataMobile);
    }
}
