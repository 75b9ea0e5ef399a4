/*
 * Declares the OCRHelper class, whose only member is an empty constructor.
 */
using System.Windows;
using DAL;
using DraleRia;

namespace BLL
{
    public class OCRHelper
    {
        public OCRHelper()
        {
        }
    }
}
