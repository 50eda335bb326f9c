/*
 * Data contract carrying the outcome of one card recognition: a success flag, a card type code and
 * text fields. Every field starts at a neutral default, so the response always has a value for
 * each member. The service fills only the fields that match the recognized card type.
 */
using System.Web;
using System.Runtime.Serialization;

namespace OCRWebService
{
    [DataContract]
    public class CardResult
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the true initializer on recoged
        /// is overwritten here and a new instance starts with Recoged false.
        /// </summary>
        public CardResult()
        {
            //default value
            recoged = false;
            // -1 means no type was assigned; the OCR mapping sets 0 or 1.
            cardType = -1;
            // These are empty strings rather than null, so fields that are never matched still
            // serialize as text.
            policeUnit = "";
            validDate = "";
            name = "";
            sex = "";
            birthday = "";
            nation = "";
            address = "";
            cardId = "";
        }

        private int cardType;
        private string policeUnit;
        private string validDate;
        private string name;
        private string sex;
        private string nation;
        private string birthday;
        private string address;
        private string cardId;

        [DataMember]
        public bool Recoged
        {
            get { return recoged; }
            set { recoged = value; }
        }

        [DataMember]
        public int CardType
        {
            get { return cardType; }
            set { cardType = value; }
        }

        [DataMember]
        public string PoliceUnit
        {
            get { return policeUnit; }
            set { policeUnit = value; }
        }

        [DataMember]
        public string ValidDate
        {
            get { return validDate; }
            set { validDate = value; }
        }

        [DataMember]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        [DataMember]
        public string Sex
        {
            get { return sex; }
            set { sex = value; }
        }

        [DataMember]
        public string Nation
        {
            get { return nation; }
            set { nation = value; }
        }

        [DataMember]
        public string Birthday
        {
            get { return birthday; }
            set { birthday = value; }
        }

        [DataMember]
        public string Address
        {
            get { return address; }
            set { address = value; }
        }

        [DataMember]
        public string CardId
        {
            get { return cardId; }
            set { cardId = value; }
        }

        private bool recoged = true;
    }
}
