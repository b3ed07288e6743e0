/*
 * Declares an empty static class Printer with no members.
 */
using System.Windows;
using System.Windows.Controls;

namespace Photooptimizer.printing.classes
{
    static class Printer
    {    }
}
