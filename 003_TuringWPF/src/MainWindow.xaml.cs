/*
 * Builds a Turing machine from two text files when the window opens, and adds each event it raises
 * to the list box; each button click runs the program and then writes the machine's state to a
 * file.
 */
using BibliotekaTuringa;
using System.Windows;
using System.Windows.Controls;

namespace TuringWPF
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        Turing maszyna;
        public MainWindow()
        {
            InitializeComponent();
            maszyna = Turing.Load("taśma.txt","program.txt");
            // The handler is attached once here, so every later click's events reach the same list
            // box.
            maszyna.PolecenieWykonane += polecenieWykonane;
            
        }

        private void polecenieWykonane(object? sender, Turing.PolecenieWykonaneEventArgs e)
        {
            lb.Items.Add(e.ToString());
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            maszyna.WykonajProgram();
            // Saving comes after the run has returned.
            maszyna.ZapiszStanMaszyny("wynik.txt");
        }
    }
}
