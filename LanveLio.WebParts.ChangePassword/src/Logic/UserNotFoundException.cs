/*
 * Raised by ChangePassword when no account has the searched name.
 */
using System;


namespace LanveLio.WebParts.Logic
{
    public class UserNotFoundException: Exception
    { 
        public UserNotFoundException() 
        {
        
        } 
    }
}
