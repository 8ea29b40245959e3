namespace DraneVo.Features.Metrics.Helper
{
    /// <summary>
    /// A service request as JSON carries it: contract, command and payload.
    /// </summary>
    public class Request<TContract, TCommand, TPayload>
    {
        public Request(TContract contract, TCommand command, TPayload payload)
        {
            Contract = contract;
            Command = command;
            Payload = payload;
        }

        public TContract Contract { get; }
        public TCommand Command { get; }
        public TPayload Payload { get; }
    }
}
