/*
 * A small user edit model. MaxLength(30) makes validation reject a User_Name or Phone_Number
 * longer than 30 characters.
 */
using DataLayer.Models.Authentication.User;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataLayer.Models.Request_Class
{
    public class User_Detail_Model
    {

        public int Id { get; set; }
        [MaxLength(30)]
        public string User_Name { get; set; }
        [MaxLength(30)]
        public string Phone_Number { get; set; }

    }
}
