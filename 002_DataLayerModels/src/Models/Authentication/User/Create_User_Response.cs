/*
 * Pairs a token string with an ApplicationUser so both can be returned as one object.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataLayer.Models.Authentication.User
{
    public class Create_User_Response
    {    

        public string Token { get; set; }
        public ApplicationUser User { get; set; }
    }
}
