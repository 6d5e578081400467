// Stand-in for the IMail API (IMailAPI_NET) of the IMail server, the host program: the user record
// and the one call that signs a user in against the store's users file. Not the maker's code.
namespace IMailAPI_NET
{
    using System;
    using System.IO;

    /// <summary>
    /// The signed-in user and the rights IMail gives him.
    /// </summary>
    public class UserData
    {
        public string Name { get; set; }
        public bool SysAdmin { get; set; }
        public bool DomainAdmin { get; set; }
        public bool ListAdmin { get; set; }
        public bool ListOwner { get; set; }

        /// <summary>
        /// Signs a user in against the users file, one user a line:
        /// name:password:SysAdmin:DomainAdmin:ListAdmin:ListOwner (flags 0 or 1, # starts a comment).
        /// </summary>
        /// <returns>The user, or null when the name or password is wrong or empty.</returns>
        public static UserData SignIn(string usersFile, string name, string password)
        {
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(password))
            {
                return null;
            }
            foreach (string line in File.ReadAllLines(usersFile))
            {
                string[] fields = line.Split(':');
                if (line.StartsWith("#") || fields.Length < 6)
                {
                    continue;
                }
                if (string.Compare(fields[0], name, StringComparison.OrdinalIgnoreCase) == 0 && fields[1] == password)
                {
                    return new UserData
                    {
                        Name = fields[0],
                        SysAdmin = fields[2] == "1",
                        DomainAdmin = fields[3] == "1",
                        ListAdmin = fields[4] == "1",
                        ListOwner = fields[5] == "1"
                    };
                }
            }
            return null;
        }
    }
}
