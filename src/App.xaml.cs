using System.Windows;
using R4267_test;

namespace R4267_test
{
    public partial class App : Application
    {
    }
}
