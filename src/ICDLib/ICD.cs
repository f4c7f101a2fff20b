/*
 * Holds an ICD code and its name as plain strings; both start empty, and the properties read and
 * write them directly.
 */
namespace TorroLix.ICDLib
{
    class ICD
    {
        private string ICD_CODE;
        private string ICD_NAME;

        public ICD()
        {
            this.ICD_CODE = "";
            this.ICD_NAME = "";
        }
        public string Code
        {
            get { return ICD_CODE; }
            set { ICD_CODE = value; }
        }

        public string Name
        {
            get { return ICD_NAME; }
            set { ICD_NAME = value; }
        }

    }
}
