/*
 * Plain profile holder. It does not derive from DatabaseEntity, so it has no DbId and no table.
 * Amr, Role and Client hold lists of strings, Auth_Time is a DateTime, and every other member is a
 * single string.
 */
using System;
using System.Collections.Generic;

namespace Thread.Mobile.Core.Models
{
    public class UserIdentityProfile
    {
        public string S_Hash { get; set; }
        public string Sid { get; set; }
        public string Sub { get; set; }
        public DateTime Auth_Time { get; set; }
        public string Idp { get; set; }
        public List<string> Amr { get; set; }
        public string Default_Group { get; set; }
        public List<string> Role { get; set; }
        public string Application { get; set; }
        public List<string> Client { get; set; }
        public string Name { get; set; }
        public string Preferred_Username { get; set; }
        public string First_Name { get; set; }
        public string Last_Name { get; set; }
        public string Default_Group_Name { get; set; }
    }
}
