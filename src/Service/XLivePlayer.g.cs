namespace ElviRix.Service
{
    internal delegate global::ElviRix.ProcessResult ParseResultCommand(XLiveTransport Transport, object Target);
}
