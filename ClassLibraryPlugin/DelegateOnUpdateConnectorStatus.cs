/*
 * Signature of a connector's onUpdateConnectorStatus event, carrying its ConnectorStatus.
 */
namespace ClassLibraryPlugin
{
    public delegate void DelegateOnUpdateConnectorStatus(ConnectorStatus connectorStatus);
}
