/*
 * Pairs a stored object with its display text for a selector list; assigning Value overwrites
 * Description, so custom text must be set after Value.
 */
namespace PeltaFen.OnlineConsultant.Data
{
    public class ComboBoxItem
    {
        private object _Value;
        private string _Description;

        public ComboBoxItem()
        {
            Value = null;
            Description = null;
        }


        public object Value 
        {
            get { return _Value; }
            set
            {
                _Value = value;
                // A null value leaves the previous Description untouched.
                if (_Value != null)
                {
                    _Description = _Value.ToString();
                }
            }
        }

        public string Description
        {
            get { return _Description; }
            set { _Description =value ;}
        }        

    }
}
