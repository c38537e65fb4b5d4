/*
 * Adds an integer State to DialogData to record a client's presence; the constructor only calls
 * the base one.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PeltaFen.OnlineConsultant.Db.Model {
    public class Presence : DialogData {
        public int State { get; set; } // actual client presence state

        public Presence()
            :base()
        {
        }
    }

}
