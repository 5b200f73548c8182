using DataLayer.Models.Child.User;
using Microsoft.EntityFrameworkCore;

namespace DataLayer.Data
{
    // Vehicles and own-driver trips: the company database's sets they read.
    public partial class Child_dbcontext
    {
    }
}
