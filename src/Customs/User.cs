/*
 * Keeps a user id in a static field shared by all instances. The constructor loads it from the
 * application's "IdUsuario" property when present, and PruebaId returns it.
 */
using System;
using Xamarin.Forms;

namespace Applicacion.Customs
{
    public class User
    {
        public static String idUsuario= "";

        public User(String idU)
        {
            if (Application.Current.Properties.ContainsKey("IdUsuario"))
            {
                idUsuario = Application.Current.Properties["IdUsuario"].ToString();
            }
        }

        public String PruebaId()
        {
            return idUsuario;
        }
    }
}
