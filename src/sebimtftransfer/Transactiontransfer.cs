using BLL;
using BLL.FunctionBase;
using BLL.Windows;
using DAL;
using DAL.Procedure;
using DAL.Table;
using initconnect;
using JSPlannerBLL;
using Microsoft.Office.Interop.Excel;
using Microsoft.VisualBasic;
using System;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using static BLL.FunctionBase.Enum;
using static BLL.FunctionBase.Resource;
using static OfficeOpenXml.ExcelErrorValue;

namespace sebimtftransfer
{
    public partial class Transactiontransfer : BLL.BllDisposable
    {
        /// <summary>
        /// Sets no state here; the parameterless BllDisposable base constructor still runs first,
        /// implicitly.
        /// </summary>
        public Transactiontransfer()
        {
        }
    }
}
