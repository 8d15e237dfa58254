/*
 * Adds WebSocket message assignment to the base inspector contract.
 */
namespace Fiddler
{
    public interface IWSMInspector : IBaseInspector2
    {
        void AssignMessage(WebSocketMessage oWSM);
    }
}
