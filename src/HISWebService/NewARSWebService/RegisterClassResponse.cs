/*
 * Response with a success flag, a message and a list of register classes. Each class is described
 * by an ID, a name, codes, an order, flags, a default recipe, a hospital and a display color.
 */
using System.Collections.Generic;

namespace HISWebService.NewARSWebService
{
    public class RegisterClassResponse
    {
        public string Issuccess { get; set; }

        public string Msg { get; set; }

        public List<RegisterClassInfo> registerclassinfo { get; set; }
    }




    public class RegisterClassInfo
    {
        public string RegisterClassId { get; set; }

        public string RegisterClassName { get; set; }

        public string InputCode { get; set; }

        public string FullCode { get; set; }

        /// <summary>
        /// OrderNo and the Flag fields are strings, so callers must parse them before sorting or
        /// testing them.
        /// </summary>
        public string OrderNo { get; set; }

        public string FlagInvalid { get; set; }

        public string FlagRegister { get; set; }

        public string FlagFree { get; set; }

        public string FlagNeedShowDoc { get; set; }

        public string DefaultRecipeId { get; set; }

        public string HospitalId { get; set; }

        public string ShowColor { get; set; }
    }
}
