/// <summary>
/// Holds a token and a server URL in static fields, shared by any code that sets or reads them.
/// </summary>
public static class User 
{

       public static string token;
       public static string serverUrl;
   
}
