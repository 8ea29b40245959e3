/*
 * Contract for loading and saving per-user data in matching get and save pairs: the last session
 * state, message history, network history and promote-toast state. Each Save method takes the same
 * type its Get counterpart returns, so data read, changed and written back keeps one shape.
 */
using System.Xml.Serialization;
using RenveVel.Model;
using RenveVel.Model.MessageHistory;
using RenveVel.Model.NetworkHistory;
using RenveVel.Utilities;

namespace RenveVel.Services
{
    internal interface IUserDataAgent
    {
        SessionState GetLastSessionState();

        void SaveSessionState(SessionState state);

        MessageHistory GetMessageHistory();

        void SaveMessageHistory(MessageHistory history);

        NetworkHistory GetNetworkHistory();

        void SaveNetworkHistory(NetworkHistory history);

        PromoteToastState GetPromoteToastState();

        void SavePromoteToastState(PromoteToastState promoteToast);
    }
}
