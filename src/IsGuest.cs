/*
 * Static guest flag that lasts across scene loads; LoginHandler sets it and FetchMedia reads it.
 */
using UnityEngine;

public static class IsGuest 
{

       public static bool isGuest = false;
   
}
