/*
 * Builds one status line for a squad from four optional parts: morale, location, destination and
 * arrival. Each Update method stores one value and then calls CombineStrings and ChangeText.
 * CombineStrings gives each part a caption, or none when the value is null or empty. ChangeText
 * joins captions and values with three-space gaps and writes the line to the label in upper case.
 */
using System;
using UnityEngine;

namespace EvteLio
{
    public class SquadStatus : MonoBehaviour
    {   
        /// <summary>
        /// Captions, rebuilt on every update from whether the matching value is present.
        /// </summary>
        private string moraleString = string.Empty;
        
        private string locationString = string.Empty;
        
        private string destinationString = string.Empty;
        
        private string arrivalString = string.Empty;
        
        /// <summary>
        /// Raw values; null until their Update method is first called.
        /// </summary>
        private string morale;
        
        private string location;
        
        private string destination;
        
        private string arrival;

        [SerializeField]
        private UILabel label;
        
        private void CombineStrings()
        {
            // A null value and an empty value both drop the caption.
            if(((this.morale != string.Empty) 
                        && (this.morale != null)))
            {
                this.moraleString = "Morale: ";
            }
            else
            {
                this.moraleString = string.Empty;
            }
            if(((this.location != string.Empty) 
                        && (this.location != null)))
            {
                this.locationString = "location: ";
            }
            else
            {
                this.locationString = string.Empty;
            }
            if(((this.destination != string.Empty) 
                        && (this.destination != null)))
            {
                this.destinationString = "destination: ";
            }
            else
            {
                this.destinationString = string.Empty;
            }
            if(((this.arrival != string.Empty) 
                        && (this.arrival != null)))
            {
                this.arrivalString = "arrival: ";
            }
            else
            {
                this.arrivalString = string.Empty;
            }
        }
        
        private void ChangeText()
        {
            // Null values concatenate as empty, and the gaps are always added. Morale "high" alone
            // gives "MORALE: HIGH" followed by nine spaces.
            this.label.text = (this.moraleString + 
                        (this.morale + 
                        ("   " + 
                        (this.locationString + 
                        (this.location + 
                        ("   " + 
                        (this.destinationString + 
                        (this.destination + 
                        ("   " + 
                        (this.arrivalString + this.arrival)))))))))).ToUpper();
        }
        
        /// <summary>
        /// Each setter rebuilds both captions and text, so the parts can be set in any order.
        /// </summary>
        public void UpdateStatusMorale(string newMorale)
        {
            this.morale = newMorale;
            this.CombineStrings();
            this.ChangeText();
        }
        
        public void UpdateStatusLocation(string newLocation)
        {
            this.location = newLocation;
            this.CombineStrings();
            this.ChangeText();
        }
        
        public void UpdateStatusDestination(string newDestination)
        {
            this.destination = newDestination;
            this.CombineStrings();
            this.ChangeText();
        }
        
        public void UpdateStatusArrival(string newArrival)
        {
            this.arrival = newArrival;
            this.CombineStrings();
            this.ChangeText();
        }
    }
}
