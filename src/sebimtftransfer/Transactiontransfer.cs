/*
 * Declares Transactiontransfer, a BllDisposable subclass with an empty constructor.
 */
using BLL;
using Microsoft.VisualBasic;
using System;

namespace sebimtftransfer
{
    public partial class Transactiontransfer : BLL.BllDisposable
    {
        /// <summary>
        /// Only the implicit parameterless base constructor runs here.
        /// </summary>
        public Transactiontransfer()
        {
        }
    }
}
