/*
 * Reports the base API version as a static constant, currently 1.0.
 */
using System;

namespace RepGestionBase
{
    public class BaseApi
    {
        public static double Version()
        {
            return 1.0;
        }
    }
}
