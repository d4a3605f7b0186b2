/*
 * Exercises the Turing machine library and its console program with one sample program whose run
 * is known step by step. The sample tape "IOIaI" puts state a before the fourth cell. The program
 * rewrites cells and moves the head left until it reaches state c, which has no rule, leaving
 * "IcIOO". The same five steps are expected from the console output, the step events and the
 * stored history. Helpers give each test a fresh temporary folder and run the console build as a
 * separate dotnet process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using BibliotekaTuringa;
using Xunit;

namespace Testy
{
    public class TestyTuringa
    {
        static readonly string[] przykładowyProgram = { "aIOb", "bOLa", "aOIc" };
        /// <summary>
        /// Tape after each step from "IOIaI": aIOb writes O (IOIbO), bOLa moves left (IOaIO), aIOb
        /// again (IObOO), bOLa again (IaOOO), aOIc (IcIOO); state c has no rule, so the run ends.
        /// </summary>
        static readonly string[] krokiPrzykładu = { "IOIbO", "IOaIO", "IObOO", "IaOOO", "IcIOO" };

        static string nowyFolder()
        {
            // A random name gives each test its own folder, so the wynik.txt files written by
            // different tests cannot collide.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        static (int kod, string[] wyjście, string błędy) uruchomKonsolę(string folder, params string[] argumenty)
        {
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, RedirectStandardOutput = true, RedirectStandardError = true, StandardOutputEncoding = Encoding.UTF8 };
            // The console assembly is expected beside the test assembly; the working directory set
            // above decides where the console writes wynik.txt.
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "MaszynaTuringa.dll"));
            foreach (string argument in argumenty) start.ArgumentList.Add(argument);
            using Process proces = Process.Start(start)!;
            string wyjście = proces.StandardOutput.ReadToEnd();
            string błędy = proces.StandardError.ReadToEnd();
            proces.WaitForExit();
            // Splitting on newline with empty entries removed means a trailing newline adds no
            // element to the compared array.
            return (proces.ExitCode, wyjście.Split('\n', StringSplitOptions.RemoveEmptyEntries), błędy);
        }

        [Fact]
        public void KonsolaWykonujeProgramIZapisujeWynik()
        {
            string folder = nowyFolder();
            string program = Path.Combine(folder, "program.txt"), taśma = Path.Combine(folder, "taśma.txt");
            File.WriteAllLines(program, przykładowyProgram);
            File.WriteAllText(taśma, "IOIaI");

            var (kod, wyjście, _) = uruchomKonsolę(folder, program, taśma);

            Assert.Equal(0, kod);
            // The console echoes its two arguments, prints each step as it runs, then prints the
            // header and the whole history again.
            string[] oczekiwane = new[] { program, taśma }.Concat(krokiPrzykładu).Append("Historia stanów:").Concat(krokiPrzykładu).ToArray();
            Assert.Equal(oczekiwane, wyjście);
            Assert.Equal("IcIOO", File.ReadAllText(Path.Combine(folder, "wynik.txt")));
        }

        [Fact]
        public void KonsolaOdrzucaZłąLiczbęArgumentów()
        {
            var (kod, wyjście, błędy) = uruchomKonsolę(nowyFolder(), "program.txt");

            Assert.Equal(1, kod);
            // Even with a wrong argument count, the argument is echoed before the error goes to
            // standard error.
            Assert.Equal(new[] { "program.txt" }, wyjście);
            Assert.Equal("Niewłaściwa liczba argumentów linii komend", błędy.Trim());
        }

        [Fact]
        public void SprawdźProgramOdrzucaBłędneProgramy()
        {
            void odrzuca(string komunikat, params string[] program) =>
                Assert.Equal(komunikat, Assert.Throws<TuringException>(() => Turing.SprawdźProgram(program)).Message);

            odrzuca("Program nie zawiera żadnej linii");
            odrzuca("Pusta linia programu", "aIOb", "");
            // A program line must be exactly four characters; the trailing space makes five.
            odrzuca("Niepoprawna długość linii programu", "aIOb ");
            odrzuca("Niepoprawna składnia czwórki", "aIob");
            // aIIa writes back the symbol it read and stays in state a, so it changes nothing.
            odrzuca("Palindrom: linia programu nie wprowadzająca zmian", "aIIa");
            // Two lines for the same state and read symbol are refused even when their actions
            // differ.
            odrzuca("Powtarzające się programy", "aIOb", "aILc");
        }

        [Fact]
        public void KonstruktorOdrzucaBłędneKomórkiTaśmy()
        {
            foreach (string taśma in new[] { "IOLI", "IOiI", "IO1I" })
            {
                var błąd = Assert.Throws<TuringException>(() => new Turing(taśma.ToCharArray(), 'a', 0, przykładowyProgram));
                Assert.Equal("Niepoprawna taśma", błąd.Message);
                // The constructor wraps the per-cell error, so both the outer and the inner
                // message are checked; L, lowercase i and a digit are all refused.
                Assert.Equal("Niepoprawny symbol na taśmie", Assert.IsType<TuringException>(błąd.InnerException).Message);
            }
        }

        [Fact]
        public void ParsujZapisTaśmyCzytaGłowicęIOdrzucaRuchy()
        {
            var (taśma, stan, położenie) = Turing.ParsujZapisTaśmy("IOIaI");

            Assert.Equal("IOII", new string(taśma));
            Assert.Equal('a', stan);
            // The state letter is taken out of the cells, and its index becomes the head position,
            // the cell that followed it.
            Assert.Equal(3, położenie);
            Assert.Throws<TuringException>(() => Turing.ParsujZapisTaśmy("IaLI"));
            Assert.Throws<TuringException>(() => Turing.ParsujZapisTaśmy("IaRI"));
        }

        [Fact]
        public void LoadOdrzucaBłędnyStanGłowicy()
        {
            string folder = nowyFolder();
            string program = Path.Combine(folder, "program.txt");
            File.WriteAllLines(program, przykładowyProgram);
            foreach (string zapis in new[] { "IOI", "IOIa" })
            {
                string taśma = Path.Combine(folder, "taśma.txt");
                File.WriteAllText(taśma, zapis);
                // Assert.Throws matches the exact type, so Load must throw a plain Exception here,
                // not a TuringException, both with no state letter and with one after the last
                // cell.
                Assert.Equal("Błędny stan głowicy", Assert.Throws<Exception>(() => Turing.Load(taśma, program)).Message);
            }
        }

        [Fact]
        public void ZapiszStanMaszynyPiszeToCoParsujZapisTaśmyCzyta()
        {
            string plik = Path.Combine(nowyFolder(), "wynik.txt");
            new Turing("IOII".ToCharArray(), 'a', 3, przykładowyProgram).ZapiszStanMaszyny(plik);

            var (taśma, stan, położenie) = Turing.ParsujZapisTaśmy(File.ReadAllText(plik));

            // Writing the machine and parsing the file back gives the same cells, state and head
            // position.
            Assert.Equal(("IOII", 'a', 3), (new string(taśma), stan, położenie));
        }

        [Fact]
        public void WykonajProgramZgłaszaKażdyKrokIZbieraHistorię()
        {
            var maszyna = new Turing("IOII".ToCharArray(), 'a', 3, przykładowyProgram);
            var zgłoszone = new System.Collections.Generic.List<string>();
            maszyna.PolecenieWykonane += (_, e) => zgłoszone.Add(e.ToString());

            // Each step fires PolecenieWykonane, and the event argument's ToString gives the tape
            // with the state letter in place.
            maszyna.WykonajProgram();

            Assert.Equal(krokiPrzykładu, zgłoszone);
            Assert.Equal(krokiPrzykładu, maszyna.HistoriaStanów);

            // A step off the left end stops the run; the state letter goes before the first cell.
            var zLewegoKońca = new Turing("IO".ToCharArray(), 'a', 0, new[] { "aILb" });
            zLewegoKońca.WykonajProgram();
            Assert.Equal(new[] { "bIO" }, zLewegoKońca.HistoriaStanów);
        }
    }
}
