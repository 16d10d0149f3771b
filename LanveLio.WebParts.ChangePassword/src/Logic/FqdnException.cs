/*
 * Raised by GetDomainRoot when the domain name contains no dot.
 */
using System;


namespace LanveLio.WebParts.Logic
{
    public class FqdnException : Exception 
    { 
        public FqdnException() 
        {
        
        } 
    }
}
