using Microsoft.AspNetCore.SignalR;

namespace WebApplication3.Hubs
{
    // The hub the services push through; a host maps it. Each connection joins its user's group "user-{id}".
    public class TripNotificationHub : Hub
    {
        public override async Task OnConnectedAsync()
        {
            if (Context.UserIdentifier != null)
                await Groups.AddToGroupAsync(Context.ConnectionId, "user-" + Context.UserIdentifier);
            await base.OnConnectedAsync();
        }
    }
}
