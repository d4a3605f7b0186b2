/*
 * Loads a Turing machine from two command-line files, prints each executed command through an
 * event, saves the final state to wynik.txt, then lists the state history.
 */
using System;
using BibliotekaTuringa;

namespace MaszynaTuringa {
    class Program {
        static void Main(string[] args) {
            foreach (string s in args) { Console.WriteLine(s); }
            // Exactly two arguments are required; otherwise the program exits with code 1 before
            // loading anything.
            if (args.Length != 2) {
                Console.Error.WriteLine("Niewłaściwa liczba argumentów linii komend");
                Environment.ExitCode = 1;
                return;
            }
            // The command line gives the program path first and the tape path second, but Load
            // takes them in the opposite order.
            string pathDoTaśmy = args[1];
            string pathDoProgramu = args[0];

            Turing maszyna = Turing.Load(pathDoTaśmy, pathDoProgramu);
            // Subscribing before WykonajProgram means each step is printed as it runs.
            maszyna.PolecenieWykonane += polecenieWykonane;
            maszyna.WykonajProgram();
            maszyna.ZapiszStanMaszyny("wynik.txt");

            Console.WriteLine("Historia stanów:");
            foreach (string stan in maszyna.HistoriaStanów)
                Console.WriteLine(stan);
        }
        private static void polecenieWykonane(object? sender, BibliotekaTuringa.Turing.PolecenieWykonaneEventArgs e)
            => Console.WriteLine(e);
    }
}
