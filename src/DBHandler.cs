/*
 * Manages a local SQLite store under the user's ApplicationData folder that holds an event log and
 * key/value settings. It also opens two bundled lookup databases, a city list and a currency
 * table, from the Resources folder under the PWD setting. One instance is shared through
 * GetInstance; its constructor prepares the files and tables, records any setup failure in
 * db_error_message and leaves later connections null when it stops early. InsertLog reports each
 * event to the web service and stores it locally with a Synced flag; on failure it sets the
 * UNSYNCEDLOGS setting, which SyncUnsyncedLogs reads to resend pending rows. The reader methods
 * share one reader field per connection, so their calls must not overlap.
 */
using FFME.WsObject;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace FFME
{
    public class DBHandler
    {

        /// <summary>
        /// Shared instance, created on the first GetInstance call.
        /// </summary>
        private static DBHandler dbHandler;

        /// <summary>
        /// Opened on client.sqlite. command runs writes and command_reader runs queries, so
        /// SyncUnsyncedLogs can update rows through command while its reader on command_reader is
        /// still open.
        /// </summary>
        private readonly SQLiteConnection connection;
        private readonly SQLiteCommand command;
        private readonly SQLiteCommand command_reader;
        private SQLiteDataReader data_reader;

        private readonly SQLiteConnection city_connection;
        private readonly SQLiteCommand city_command;
        private SQLiteDataReader city_data_reader;

        private readonly SQLiteConnection currency_connection;
        private readonly SQLiteCommand currency_command;
        private SQLiteDataReader currency_data_reader;

        /// <summary>
        /// Reused by every InsertLog call, which overwrites all its fields before sending.
        /// </summary>
        private readonly SetLogRequest requestObj = new SetLogRequest();

        public string db_error_message;
        /// <summary>
        /// Set when a bundled lookup database is missing or fails its test query; db_error_message
        /// then holds the matching resource text.
        /// </summary>
        public bool faulty_install = false;
        /// <summary>
        /// Cleared after the first failed send. InsertLog then stops calling the service for the
        /// rest of this instance's life and stores rows as unsynced.
        /// </summary>
        private bool available = true;

        public static DBHandler GetInstance()
        {
            if (dbHandler == null) dbHandler = new DBHandler();
            return dbHandler;
        }

        public DBHandler()
        {
            string appDataLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CinemaVallatecClient");
            var dbPath = Path.Combine(appDataLocation, "client.sqlite");

            if (!Directory.Exists(appDataLocation)) Directory.CreateDirectory(appDataLocation);

            try
            {
                // When FirstRunDB is set, any existing database is deleted so the first run starts
                // with empty tables. The flag is saved as false only after the file exists.
                if (Properties.Settings.Default.FirstRunDB && File.Exists(dbPath)) File.Delete(dbPath);
                if (!File.Exists(dbPath)) SQLiteConnection.CreateFile(dbPath);
                Properties.Settings.Default.FirstRunDB = false;
                Properties.Settings.Default.Save();
            }
            catch
            {
                // Restoring the flag makes the next start retry the delete and create. Returning
                // here leaves connection and every command null, so the other methods cannot be
                // used.
                Properties.Settings.Default.FirstRunDB = true;
                Properties.Settings.Default.Save();
                db_error_message = Application.Current.Resources["db_client_error"].ToString();
                return;
            }

            connection = new SQLiteConnection("Data Source=" + dbPath);
            connection.Open();

            command = connection.CreateCommand();
            command_reader = connection.CreateCommand();

            // EventLog column indexes are Number 0, Time 1, UserID 2, Event 3, MovieID 4,
            // Description 5 and Synced 6; the GetString and GetValue calls below rely on this
            // order.
            command.CommandText = "CREATE TABLE IF NOT EXISTS [EventLog] ([Number] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,[Time] TEXT NOT NULL, [UserID] TEXT NOT NULL, [Event] TEXT NOT NULL, [MovieID] TEXT NOT NULL, [Description] TEXT, [Synced] INTEGER NOT NULL)";
            command.ExecuteNonQuery();
            command.CommandText = "CREATE TABLE IF NOT EXISTS [Settings] ([Key] TEXT NOT NULL, [Value] TEXT NOT NULL)";
            command.ExecuteNonQuery();

            try
            {
                // Throwing sends a missing file to the same catch as a failed open or query.
                if (!File.Exists(Properties.Settings.Default.PWD + @"\Resources\citylist.sqlite")) throw new Exception();
                city_connection = new SQLiteConnection("Data Source=" + Properties.Settings.Default.PWD + @"\Resources\citylist.sqlite");
                city_connection.Open();
                city_command = city_connection.CreateCommand();
                // The test query only proves that the table and its columns exist; its reader is
                // closed at once.
                city_command.CommandText = "SELECT state, city FROM 'citylist' LIMIT 3";
                city_data_reader = city_command.ExecuteReader();
                city_data_reader.Close();
            }
            catch
            {
                db_error_message = Application.Current.Resources["db_citylist_error"].ToString();
                faulty_install = true;
                // Returning here skips the currency check, so currency_connection and
                // currency_command stay null.
                return;
            }

            try
            {
                if (!File.Exists(Properties.Settings.Default.PWD + @"\Resources\currency.sqlite")) throw new Exception();
                currency_connection = new SQLiteConnection("Data Source=" + Properties.Settings.Default.PWD + @"\Resources\currency.sqlite");
                currency_connection.Open();
                currency_command = currency_connection.CreateCommand();
                currency_command.CommandText = "SELECT Country, CurrencySymbol FROM 'currency' LIMIT 3";
                currency_data_reader = currency_command.ExecuteReader();
                currency_data_reader.Close();
            }
            catch
            {
                db_error_message = Application.Current.Resources["db_country_currency_error"].ToString();  
                faulty_install = true;
            }
        }

        private static string SqlText(object value)
        {
            // Columns declared NOT NULL get an empty string instead of null, so a null user or
            // movie id can still be stored.
            return value == null ? "" : value.ToString();
        }

        public void Close()
        {
            // Each connection may be null because the constructor can return early.
            if (connection != null) connection.Close();
            if (city_connection != null) city_connection.Close();
            if (currency_connection != null) currency_connection.Close();
        }

        /// <summary>
        /// A nonzero local skips the web call and is stored as the Synced value as given. With
        /// local 0, the row is marked 1 only when the service answers Code 1. For example, a Code 0
        /// reply stores the row with Synced 0, sets UNSYNCEDLOGS to "1" and turns off later sends.
        /// </summary>
        public async Task InsertLog(string log_event, string description, int local = 0)
        {
            int synced = local;
            requestObj.Token = MainData.Token;
            requestObj.MovieId = MainData.MovieId;
            requestObj.Event = log_event;
            requestObj.Type = "1";
            requestObj.Description = description;

            try
            {
                if (available && synced == 0)
                {
                    SetLogResponse responseSetLogObj = await WebServiceConnector.getInstance().SetLogService(requestObj);
                    if (responseSetLogObj.Code == 1)
                        synced = 1;
                    else
                    {
                        available = false;
                        synced = 0;
                        InsertSettings("UNSYNCEDLOGS", "1");
                    }
                }
            }
            catch
            {
                available = false;
                synced = 0;
                InsertSettings("UNSYNCEDLOGS", "1");
            }
            finally
            {
                // The finally block stores the row whether the send succeeded, failed or threw.
                // Time is UtcNow formatted by the current culture. Event is upper-cased, and
                // ReadLastLog upper-cases its argument too, so it finds the row.
                command.CommandText = "INSERT INTO EventLog (Time,UserID,Event,MovieID,Description,Synced) VALUES (@time,@user,@event,@movie,@description,@synced)";
                command.Parameters.Clear();
                command.Parameters.AddWithValue("@time", DateTime.UtcNow.ToString());
                command.Parameters.AddWithValue("@user", SqlText(MainData.User));
                command.Parameters.AddWithValue("@event", log_event.ToUpper());
                command.Parameters.AddWithValue("@movie", SqlText(MainData.MovieId));
                command.Parameters.AddWithValue("@description", SqlText(description));
                command.Parameters.AddWithValue("@synced", synced);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns true when nothing is flagged or every pending row was sent, and false at the
        /// first failed row. Rows sent before that stay marked 1, and the rest wait for a later
        /// call. The stored Description goes through GetDescription, so only the part between its
        /// first and second '=' is sent.
        /// </summary>
        public async Task<bool> SyncUnsyncedLogs()
        {
            string result = ReadSettings("UNSYNCEDLOGS");
            if (result != null && result.Equals("1"))
            {
                command_reader.CommandText = "SELECT * FROM EventLog WHERE UserID = @user AND Synced = '0' ";
                command_reader.Parameters.Clear();
                command_reader.Parameters.AddWithValue("@user", SqlText(MainData.User));
                // A local request object, so resending does not disturb the field that InsertLog
                // uses.
                SetLogRequest requestObj = new SetLogRequest();

                data_reader = command_reader.ExecuteReader();

                while (data_reader.Read())
                {
                    // Rows are resent with the current token; MovieID and Event come from the
                    // stored row.
                    requestObj.Token = MainData.Token;
                    requestObj.MovieId = data_reader.GetString(4);
                    requestObj.Event = data_reader.GetString(3);
                    requestObj.Type = "1";
                    requestObj.Description = GetDescription(data_reader.GetString(5));

                    try
                    {
                        SetLogResponse responseObj = await WebServiceConnector.getInstance().SetLogService(requestObj);
                        if (responseObj.Code == 1)
                        {
                            command.CommandText = "UPDATE EventLog SET Synced = '1' WHERE Number = @number";
                            command.Parameters.Clear();
                            // Number, the primary key, picks the row just sent.
                            command.Parameters.AddWithValue("@number", data_reader.GetValue(0));
                            command.ExecuteNonQuery();
                        }
                        else
                        {
                            // The reader is closed and command_reader reset before returning, so
                            // the next query on command_reader can run.
                            data_reader.Close();
                            command_reader.Reset();
                            return false;
                        }
                    }
                    catch
                    {
                        data_reader.Close();
                        command_reader.Reset();
                        return false;
                    }
                }
                // The flag is cleared only after every selected row has been sent, and only when no
                // other user's row is left unsynced either.
                command.CommandText = "SELECT COUNT(*) FROM EventLog WHERE Synced = '0'";
                command.Parameters.Clear();
                // ExecuteScalar returns COUNT(*) as a long, hence the cast.
                if ((long)command.ExecuteScalar() == 0) InsertSettings("UNSYNCEDLOGS", "0");
                data_reader.Close();
                command_reader.Reset();
            }
            return true;
        }

        /// <summary>
        /// The text between the first and second '=' is returned, so "seat=12" gives "12" and
        /// "a=b=c" gives "b". Null, empty or a value without '=' gives "".
        /// </summary>
        private string GetDescription(string v)
        {
            string tmp = "";
            if (!string.IsNullOrEmpty(v) && v.Contains("="))
            {
                tmp = v.Split('=')[1];
            }
            return tmp;
        }

        /// <summary>
        /// Returns the Time, the MovieID and the GetDescription value of the newest row (highest
        /// Number) for the current user and event. With no match, all three entries are null.
        /// </summary>
        public string[] ReadLastLog(string log_event)
        {
            string[] arr = new string[3];
            command_reader.CommandText = "SELECT * FROM EventLog WHERE UserID = @user AND Event = @event ORDER BY Number DESC LIMIT 1";
            command_reader.Parameters.Clear();
            command_reader.Parameters.AddWithValue("@user", SqlText(MainData.User));
            command_reader.Parameters.AddWithValue("@event", log_event.ToUpper());

            data_reader = command_reader.ExecuteReader();

            // LIMIT 1 means this loop runs at most once.
            while (data_reader.Read())
            {
                arr[0] = data_reader.GetString(1);
                arr[1] = data_reader.GetString(4);
                arr[2] = GetDescription(data_reader.GetString(5));
            }

            data_reader.Close();
            command_reader.Reset();

            return arr;
        }

        /// <summary>
        /// Only the current user's synced rows are removed; unsynced ones stay for
        /// SyncUnsyncedLogs.
        /// </summary>
        public void DeleteLogs()
        {
            command.CommandText = "DELETE FROM EventLog WHERE UserID = @user AND Synced = '1'";
            command.Parameters.Clear();
            command.Parameters.AddWithValue("@user", SqlText(MainData.User));
            command.ExecuteNonQuery();
            // Dropping the sqlite_sequence entry resets AUTOINCREMENT to the largest remaining
            // Number. With rows 7 and 9 left, the next row gets 10; with none left, it gets 1.
            command.CommandText = "DELETE FROM sqlite_sequence WHERE NAME = 'EventLog'";
            command.Parameters.Clear();
            command.ExecuteNonQuery();
        }

        public void InsertSettings(string key, string value)
        {
            // Settings has no unique key. Deleting before inserting keeps one row per key as long
            // as all writes go through here.
            command.CommandText = "DELETE FROM Settings WHERE KEY = @key";
            command.Parameters.Clear();
            command.Parameters.AddWithValue("@key", SqlText(key));
            command.ExecuteNonQuery();
            command.CommandText = "INSERT INTO Settings (Key,Value) VALUES (@key,@value)";
            command.Parameters.Clear();
            command.Parameters.AddWithValue("@key", SqlText(key));
            command.Parameters.AddWithValue("@value", SqlText(value));
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns the Value column of the last matching row, or null when the key is absent.
        /// </summary>
        public string ReadSettings(string key)
        {
            string result = null;

            command_reader.CommandText = "SELECT * FROM Settings WHERE Key = @key";
            command_reader.Parameters.Clear();
            command_reader.Parameters.AddWithValue("@key", SqlText(key));

            data_reader = command_reader.ExecuteReader();

            while (data_reader.Read())
                result = data_reader.GetString(1);

            data_reader.Close();
            command_reader.Reset();
            return result;
        }

        public List<string> ReadCityList(string column, string condition)
        {

            // column and condition are pasted into the SQL text, so they must be valid SQL
            // fragments. An empty condition drops the WHERE clause, and a null one makes Equals
            // throw.
            if (condition.Equals(""))
                city_command.CommandText = "SELECT DISTINCT " + column + " FROM citylist";
            else
                city_command.CommandText = "SELECT DISTINCT " + column + " FROM citylist WHERE " + condition;

            List<string> miniCityList = new List<string> { };

            city_data_reader = city_command.ExecuteReader();

            while (city_data_reader.Read())
                miniCityList.Add(city_data_reader.GetString(0));

            // Blank and single-space values are dropped before sorting.
            miniCityList.RemoveAll(delegate (string item) { return item == " " || item == ""; });
            miniCityList.Sort();

            city_data_reader.Close();
            city_command.Reset();

            return miniCityList;

        }

        /// <summary>
        /// condition is always placed in a WHERE clause, so it must be non-empty. The two columns
        /// come back as one list: sorted column1 values followed by sorted column2 values, with the
        /// row pairing lost. DISTINCT applies to pairs, so rows (A, x) and (A, y) give A, A, x, y.
        /// </summary>
        public List<string> ReadCityList(string column1, string column2, string condition)
        {
            city_command.CommandText = "SELECT DISTINCT " + column1 + "," + column2 + " FROM citylist WHERE " + condition;

            List<string> miniCityList = new List<string> { };
            List<string> miniCityList2 = new List<string> { };

            city_data_reader = city_command.ExecuteReader();

            while (city_data_reader.Read())
            {
                miniCityList.Add(city_data_reader.GetString(0));
                miniCityList2.Add(city_data_reader.GetString(1));
            }

            miniCityList.RemoveAll(delegate (string item) { return item == " " || item == ""; });
            miniCityList.Sort();

            miniCityList2.RemoveAll(delegate (string item) { return item == " " || item == ""; });
            miniCityList2.Sort();
            miniCityList.AddRange(miniCityList2);

            city_data_reader.Close();
            city_command.Reset();

            return miniCityList;

        }

        public Dictionary<string, string> ReadCountryAndCurrency()
        {
            // Each Country becomes a dictionary key, so a Country listed twice makes
            // Dictionary.Add throw.
            currency_command.CommandText = "SELECT Country, CurrencySymbol FROM 'currency'";
            currency_data_reader = currency_command.ExecuteReader();

            Dictionary<string, string> CountryCurrency_List = new Dictionary<string, string>();

            while (currency_data_reader.Read())
                CountryCurrency_List.Add(currency_data_reader.GetString(0), currency_data_reader.GetString(1));

            currency_data_reader.Close();
            currency_command.Reset();
            return CountryCurrency_List;
        }
    }
}
