/*
 * Runs a Turing machine read from a tape file and a file of quadruple program lines. Load reads
 * the tape text, splits it into uppercase cells and a lowercase state letter that marks the head,
 * checks the head, reads the program lines and passes everything to the constructor, which
 * validates the tape and the program. WykonajProgram then repeatedly finds the one line that
 * matches the current state and the cell under the head and applies it, raising PolecenieWykonane
 * after each step. During a run a handler stores each step's snapshot in HistoriaStanów. Reading,
 * saving and history entries all use the same text format, with the state letter placed before the
 * cell under the head.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace BibliotekaTuringa
{
	/// <summary>
	/// Wraps validation and file errors from the machine, keeping any underlying exception as the
	/// inner exception.
	/// </summary>
	public class TuringException : Exception
	{
		public TuringException(string? message = null, Exception? innerException = null) : base(message, innerException) { }
	}

	public class Turing
	{
		public char[] taśma { get; private set; }
		public char stanGłowicy { get; private set; }
		public int położenieGłowicy { get; private set; }
		public string[] program { get; private set; }

		public static string CzytajTaśmę(string ścieżkaPlikuTaśmy)
		{
			string? zawartoscPliku = System.IO.File.ReadAllText(ścieżkaPlikuTaśmy);
			if (zawartoscPliku == null)
			{
				throw new TuringException("Nie udało się wczytać taśmy");
			}
			return zawartoscPliku;
		}

		/// <summary>
		/// Returns one string per line, and any read failure is rethrown as a TuringException that
		/// holds the original.
		/// </summary>
		public static string[] CzytajProgram(string ścieżkaPlikuProgramu)
		{
			try
			{
				return System.IO.File.ReadAllLines(ścieżkaPlikuProgramu);
			}
			catch (Exception ex)
			{
				throw new TuringException("Błąd odczytu pliku program", ex);
			}
		}

		public static void SprawdźTaśmę(char[] taśma)
		{
			foreach (char komórka in taśma)
			{
				// A cell is an uppercase letter other than the move symbols.
				if (!char.IsUpper(komórka) || komórka == 'L' || komórka == 'R') throw new TuringException("Niepoprawny symbol na taśmie");
			}
		}

		/// <summary>
		/// Uppercase letters become cells, and the index of the lowercase letter in the text
		/// becomes the head position, so the head points at the cell written right after it. For
		/// example "ABqCD" gives cells ABCD, state q and head 2, which is over C. Other characters
		/// are skipped. If there are several lowercase letters the last one wins, and if there are
		/// none the state stays '\0' at position 0.
		/// </summary>
		public static (char[] taśma, char stanGłowicy, int położenieGłowicy) ParsujZapisTaśmy(string zapisTaśmy)
		{
			List<char> znaki = new List<char>();
			char stanGłowicy = '\0';
			int położenieGłowicy = 0;

			for (int i = 0; i < zapisTaśmy.Length; i++)
			{
				char aktualnyZnak = zapisTaśmy[i];
				if (aktualnyZnak == 'L' || aktualnyZnak == 'R') throw new TuringException("Błąd w zapisie taśmy");
				if (char.IsUpper(aktualnyZnak)) znaki.Add(aktualnyZnak);
				if (char.IsLower(aktualnyZnak))
				{
					położenieGłowicy = i;
					stanGłowicy = aktualnyZnak;
				}
			}

			return (znaki.ToArray(), stanGłowicy, położenieGłowicy);
		}

		/// <summary>
		/// Returns true when the head is unusable. "AB" (state '\0') and "ABq" (head 2 on a
		/// two-cell tape) both give true, and Load then throws.
		/// </summary>
		public static bool SprawdźStanGłowicy(char stanGłowicy, int położenieGłowicy, int długośćTaśmy)
		{
			return !char.IsLower(stanGłowicy) || (położenieGłowicy < 0 || położenieGłowicy >= długośćTaśmy);
		}

		/// <summary>
		/// Each line must be a quadruple of current state, symbol read, action (L, R or a symbol to
		/// write) and new state, for example "aBRb".
		/// </summary>
		public static void SprawdźProgram(string[] program)
		{
			List<string> znalezionePrefiksy = new List<string>();

			//0 linii
			if (program.Length == 0) throw new TuringException("Program nie zawiera żadnej linii");

			foreach (string linia in program)
			{
				//pusta linia
				if (string.IsNullOrEmpty(linia)) throw new TuringException("Pusta linia programu");

				//długość linii != 4
				if (linia.Length != 4) throw new TuringException("Niepoprawna długość linii programu");

				//czy instrukcja ma poprawną składnię
				if (!char.IsLower(linia[0]) || !char.IsUpper(linia[1]) || !char.IsUpper(linia[2]) || !char.IsLower(linia[3]))
					throw new TuringException("Niepoprawna składnia czwórki");

				//czy instrukcja nie ma żadnego wpływu na maszynę
				if (linia[0] == linia[3] && linia[1] == linia[2]) throw new TuringException("Palindrom: linia programu nie wprowadzająca zmian");

				//zdublowane instrukcje (na tych samych symbolach)
				string prefiks = linia.Substring(0, 2);
				// Rejecting a repeated state and symbol pair means at most one line can match a
				// given state and cell.
				if (znalezionePrefiksy.Contains(prefiks)) throw new TuringException("Powtarzające się programy");
				else znalezionePrefiksy.Add(prefiks);
			}
		}

		public void ZapiszStanMaszyny(string ścieżkaPliku)
		{
			try
			{
				StringBuilder stanMaszyny = new StringBuilder(new string(this.taśma));
				// Writes the same format that ParsujZapisTaśmy reads: the state letter goes in
				// front of the cell under the head, or of the first cell once the head has left the
				// tape on the left.
				stanMaszyny.Insert(Math.Max(0, this.położenieGłowicy), char.ToLower(this.stanGłowicy));
				System.IO.File.WriteAllText(ścieżkaPliku, stanMaszyny.ToString());
			}
			catch (Exception ex)
			{
				throw new TuringException("Błąd podczas zapisywania stanu maszyny", ex);
			}
		}

		/// <summary>
		/// Filled only during WykonajProgram, with one text snapshot per executed step, and cleared
		/// when each run starts.
		/// </summary>
		public List<string> HistoriaStanów { get; private set; } = new List<string>();

		/// <summary>
		/// The head state and position are stored without checks here, since Load checks them
		/// before calling. A failed tape or program check is wrapped in a TuringException that says
		/// which part was wrong.
		/// </summary>
		public Turing(char[] taśma, char stanGłowicy, int położenieGłowicy, string[] program)
		{
			if (taśma == null) throw new TuringException("Argument taśma nie może być pusty");
			if (program == null) throw new TuringException("Argument program nie może być pusty");

			try
			{
				SprawdźTaśmę(taśma);
				this.taśma = taśma;
				this.stanGłowicy = stanGłowicy;
				this.położenieGłowicy = położenieGłowicy;
			}
			catch (Exception ex)
			{
				throw new TuringException("Niepoprawna taśma", ex);
			}

			try
			{
				SprawdźProgram(program);
				this.program = program;
			}
			catch (Exception ex)
			{
				throw new TuringException("Błędny program", ex);
			}
		}

		public static Turing Load(string ścieżkaTaśmy, string ścieżkaProgramu)
		{
			string zapisTaśmy = CzytajTaśmę(ścieżkaTaśmy);
			var (taśma, stanGłowicy, położenieGłowicy) = ParsujZapisTaśmy(zapisTaśmy);

			// The head is checked before the program file is read, so a bad head stops loading
			// before the program file is opened.
			if (SprawdźStanGłowicy(stanGłowicy, położenieGłowicy, taśma.Length)) throw new Exception("Błędny stan głowicy");

			string[] program = CzytajProgram(ścieżkaProgramu);

			return new Turing(taśma, stanGłowicy, położenieGłowicy, program);
		}

		/// <summary>
		/// Returns null when the head is off the tape or when no line starts with the current state
		/// and cell symbol, and either case ends the loop in WykonajProgram.
		/// </summary>
		private string? znajdźWłaściwąLinięProgramu()
		{
			//czy można znaleźć odpowiednią linię programu
			if (położenieGłowicy < 0 || położenieGłowicy >= taśma.Length) return null;

			//znak nad głowicą
			char znakNadGłowicą = taśma[położenieGłowicy];
			foreach (string linia in this.program)
			{
				if (linia[0] == this.stanGłowicy && linia[1] == znakNadGłowicą)
				{
					return linia;
				}
			}

			return null;
		}

		/// <summary>
		/// L and R move the head one cell without writing, while any other action overwrites the
		/// cell under the head, and then the state changes. A move can leave the head at -1 or at
		/// the tape length, which the next lookup treats as a halt.
		/// </summary>
		public void wykonajWłaściwąLinięProgramu(string czwórka)
		{
			if (czwórka == null || czwórka.Length != 4)
			{
				throw new TuringException("Nieprawidłowa czwórka programu");
			}

			char symbol = czwórka[2];
			char nowyStanGłowicy = czwórka[3];

			switch (symbol)
			{
				case 'L':
					this.położenieGłowicy--;
					break;
				case 'R':
					this.położenieGłowicy++;
					break;
				default:
					this.taśma[this.położenieGłowicy] = symbol;
					break;
			}
			this.stanGłowicy = nowyStanGłowicy;
		}

		//główna petla wykonująca program interpretera
		public void WykonajProgram()
		{
			this.HistoriaStanów.Clear();
			// The collector is subscribed only for this run and removed after it, so repeated runs
			// do not record each step twice.
			this.PolecenieWykonane += zbierajHistorięStanów;
			string? linia;
			// Runs until no line applies, so a program that always finds a matching line never
			// returns.
			while ((linia = this.znajdźWłaściwąLinięProgramu()) != null)
			{
				this.wykonajWłaściwąLinięProgramu(linia);
				this.onPolecenieWykonane();
			}
			this.PolecenieWykonane -= zbierajHistorięStanów;
		}

		private void zbierajHistorięStanów(object? sender, PolecenieWykonaneEventArgs e)
		{
			HistoriaStanów.Add(e.ToString());
		}

		public event EventHandler<PolecenieWykonaneEventArgs> PolecenieWykonane;

		protected void onPolecenieWykonane()
		{
			// The tape is cloned so that each snapshot keeps its values while later steps
			// overwrite cells.
			if (PolecenieWykonane != null)
				PolecenieWykonane(this, new PolecenieWykonaneEventArgs()
				{
					PołożenieGłowicy = this.położenieGłowicy,
					StanGłowicy = this.stanGłowicy,
					Taśma = (char[])this.taśma.Clone()
				});
		}

		public class PolecenieWykonaneEventArgs : EventArgs
		{
			public char[] Taśma;
			public char StanGłowicy;
			public int PołożenieGłowicy;

			public string TaśmaAsString { get { return new string(Taśma); } }
			/// <summary>
			/// For tape ABC with state q, head 3 gives "ABCq" and head -1 gives "qABC".
			/// </summary>
			public override string ToString()
			{
				StringBuilder stanMaszyny = new StringBuilder(new string(Taśma));
				stanMaszyny.Insert(Math.Max(0, PołożenieGłowicy), char.ToLower(StanGłowicy));
				return stanMaszyny.ToString();
			}
		}
	}
}
