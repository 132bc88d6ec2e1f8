/*
 * Copies the user's first, middle and last name from the shared PersonalInfo instance into a new
 * NameInfo on each call. NameInfo.FullName joins the parts that are not blank with single spaces.
 */
using SelmeTia.Models.UserDB.PersonalInfo;

namespace SelmeTia.Services.Account
{
    public class PersonInformationService : IPersonInformationService
    {
        readonly PersonalInfo _personalInfo;

        public PersonInformationService()
        {
            // The instance is captured once here, and every later read goes through this
            // reference.
            _personalInfo = PersonalInfo.Instance;
        }

        public NameInfo GetNameInfo()
        {
            // A fresh object on each call, so a caller changing its fields does not touch
            // PersonalInfo.
            return new NameInfo
            {
                FirstName = _personalInfo.FirstName,
                MiddleName = _personalInfo.MiddleName,
                LastName = _personalInfo.LastName
            };
        }
    }

    public class NameInfo
    {
        public string FirstName;
        public string LastName;
        public string MiddleName;

        public string FullName
        {
            get
            {
                // Each part that is not blank is trimmed and followed by a space, and the last
                // Trim drops the trailing one. For example, first " Ann ", middle null and last
                // "Lee" give "Ann Lee"; all blank gives "".
                string fullName = "";
                if (!FirstName.IsNullOrWhiteSpace())
                {
                    fullName = FirstName.Trim() + " ";
                }
                if (!MiddleName.IsNullOrWhiteSpace())
                {
                    fullName = fullName + MiddleName.Trim() + " ";
                }
                if (!LastName.IsNullOrWhiteSpace())
                {
                    fullName += LastName.Trim();
                }

                return fullName.Trim();
            }
        }
    }

}
