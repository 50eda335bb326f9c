/*
 * Serializable data contract holding one string member, Photo, backed by a private field.
 */
using System.Web;
using System.Runtime.Serialization;

namespace OCRWebService
{
    [DataContract]
    public class CardImage
    {
        [DataMember]
        public string Photo
        {
            get { return photo; }
            set { photo = value; }
        }
        
        private string photo;
    }
}
