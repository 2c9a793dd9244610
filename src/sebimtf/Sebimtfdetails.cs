/*
 * One part of a partial class deriving from BLL.BllDisposable, with an empty constructor.
 */
using Oracle.ManagedDataAccess.Client;
using BLL;

namespace sebimtf
{
   public partial class Sebimtfdetails : BLL.BllDisposable
   {
       /// <summary>
       /// Empty body, so construction only runs the base class's parameterless constructor.
       /// </summary>
       public Sebimtfdetails()
       {
       }
   }
}
