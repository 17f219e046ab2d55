/*
 * Copies game data between an Oracle database and an in-memory VirtualDB, using one
 * OracleConnection owned by a lazily created singleton. Setting any of the four credential
 * properties rebuilds the connection string, and every public operation opens that connection,
 * runs its statements and closes it again in a finally block. InsertDB, UpdateDB and DeleteDB walk
 * the VirtualDB's collections in a fixed order and send one parameterized statement per item.
 * GetVDB goes the other way, reading each table back by column position. ClearDB drops the tables,
 * and ExecuteDDL and ExecuteDML replay semicolon-terminated scripts from disk.
 */
using System;
using System.Text;
using System.Data;
using System.IO;
using Oracle.DataAccess.Client;

using DataClass;
using System.Windows.Forms;

namespace ComercioModule
{
    /// <summary>
    /// Singleton data-access class: callers reach it through Instance, set Username, Password, Host
    /// and Sid, and then call the CRUD, script or load methods. All of these share odpConn, so two
    /// methods should not run at the same time.
    /// </summary>
    public class ChangeDB
    {
        /// <summary>
        /// Target object that the private Fill methods append to. GetVDB replaces it with a new
        /// VirtualDB on each call, so a VirtualDB returned earlier is not changed by a later load.
        /// </summary>
        VirtualDB ReturnVDB;
        /// <summary>
        /// volatile stops another thread from seeing a reference to an instance whose constructor
        /// has not finished during the double-checked creation in Instance.
        /// </summary>
        private static volatile ChangeDB instance;

        /// <summary>
        /// The credential fields start empty, and the connection string is only rebuilt when one of
        /// the property setters runs. Until all four have been set, the connection string holds
        /// blanks for the missing parts.
        /// </summary>
        string _username = "";
        string _password = "";
        string _host = "";
        string _sid = "";
        /// <summary>
        /// The one connection shared by every method. Each method opens it on entry and closes it
        /// in finally, so between calls its State is Closed.
        /// </summary>
        OracleConnection odpConn = new OracleConnection();

        /// <summary>
        /// Each of the four setters stores its value and then calls RefreshConnectionString.
        /// Setting all four in a row builds the string four times, and only the last build holds
        /// every value.
        /// </summary>
        public string Username
        {
            get
            {
                return _username;
            }

            set
            {
                _username = value;
                RefreshConnectionString();
            }
        }

        public string Password
        {
            get
            {
                return _password;
            }

            set
            {
                _password = value;
                RefreshConnectionString();
            }
        }

        public string Host
        {
            get
            {
                return _host;
            }

            set
            {
                _host = value;
                RefreshConnectionString();
            }
        }

        /// <summary>
        /// The value stored here becomes SERVICE_NAME in the connect descriptor, not an Oracle SID
        /// entry.
        /// </summary>
        public string Sid
        {
            get
            {
                return _sid;
            }

            set
            {
                _sid = value;
                RefreshConnectionString();
            }
        }

        /// <summary>
        /// Rebuilds odpConn's connection string from the four credential properties. It first waits
        /// until no other operation holds the connection open.
        /// </summary>
        public void RefreshConnectionString()
        {
            // Polls every 10 ms while another thread has the connection open, so a credential
            // change made during an operation takes effect only after that operation's finally
            // block closes the connection.
            while (odpConn.State == ConnectionState.Open)
            {
                System.Threading.Thread.Sleep(10);
            }

            // An ADO.NET connection string cannot be changed while the connection is open, so
            // Close runs first. Calling it on a connection that is already closed does nothing.
            odpConn.Close();
            // Builds a full TNS descriptor inline with the port fixed at 1521 and a dedicated
            // server. For Host h and Sid s the data source reads (HOST=h)(PORT=1521) …
            // (SERVICE_NAME=s).
            odpConn.ConnectionString = string.Format("User Id={0}; Password={1}; Data Source = (DESCRIPTION = (ADDRESS = (PROTOCOL = TCP)(HOST={2})(PORT={3}))(CONNECT_DATA = (SERVER = DEDICATED)(SERVICE_NAME={4})));", Username, Password, Host, 1521, Sid);
        }



        /// <summary>
        /// Private so that Instance is the only way to get an object.
        /// </summary>
        private ChangeDB()
        {
        }


        /// <summary>
        /// Double-checked lazy creation. The unlocked check lets reads after the first skip the
        /// lock, and the check inside the lock stops two threads that both saw null from each
        /// building an instance.
        /// </summary>
        public static ChangeDB Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        // This second test is what makes creation happen only once. A thread that
                        // waited on the lock finds the instance the first thread already stored.
                        if (instance == null)
                            instance = new ChangeDB();
                    }

                }
                return instance;
            }
        }
        /// <summary>
        /// A static field initializer runs before any static member is first used, so syncRoot is
        /// set before Instance locks on it, even though it is declared below.
        /// </summary>
        private static object syncRoot = new Object();

        /// <summary>
        /// Inserts every item of every collection in vdb as a new row and returns true when all of
        /// them succeed. On the first failing statement it shows the exception and returns false.
        /// No transaction is opened and ODP.NET commits each statement by itself, so rows inserted
        /// before the failure stay in the database.
        /// </summary>
        public Boolean InsertDB(VirtualDB vdb)
        {
            // Open is outside the try, so a connection failure goes to the caller as an exception
            // rather than a false return, and the finally never runs.
            odpConn.Open();
            try
            {
                string sql = "";
                try
                {
                    // Players are inserted first. Every later group carries names of rows inserted
                    // before it: companies name players, workshops name companies, towns and
                    // products, and tradings name towns, companies and transports.
                    for (int i = 0; i < vdb.PlayerInfos.Count; i++)
                    {
                        // The VALUES list has no column list, so the placeholders must follow the
                        // table's own column order. GetVDB's Fill methods read columns by the same
                        // positions.
                        sql = "INSERT INTO 플레이어 VALUES ( :Name, :PlayTime, :TickUnit )";
                        OracleCommand Command = new OracleCommand(sql, odpConn);

                        // ODP.NET binds parameters by position unless BindByName is set, so the
                        // Add calls must follow the placeholder order in the SQL. Here the names
                        // only document which value is which.
                        Command.Parameters.Add("Name", OracleDbType.Varchar2, 200).Value = vdb.PlayerInfos[i].Name;
                        Command.Parameters.Add("PlayTime", OracleDbType.Decimal).Value = vdb.PlayerInfos[i].PlayTime;
                        Command.Parameters.Add("TickUnit", OracleDbType.Decimal).Value = vdb.PlayerInfos[i].TickUnit;

                        Command.ExecuteNonQuery();
                    }
                }
                catch (Exception e)
                {
                    // Returning here still runs the outer finally, so the connection is closed
                    // before false reaches the caller.
                    MessageBox.Show("테이블 추가 실패\r\n" + e.ToString());
                    return false;
                }

                // From here on each statement has its own try. As with the player loop, the first
                // failure stops the whole method.
                for (int i = 0; i < vdb.Towns.Count; i++)
                {
                    try
                    {
                        // Fifteen positional values: name, five resource amounts, three population
                        // tiers, map x and y, image, and the three tier change values.
                        sql = @"INSERT INTO 마을 VALUES (:Name , :Tree , :Ore, :Food, :Fish, :Livestock, :HPop, :MPop, :LPop, :x, :y, :Image, :HPopChange, :MPopChange, :LPopChange )";

                        OracleCommand Command = new OracleCommand(sql, odpConn);
                        Command.Parameters.Add("Name", OracleDbType.Varchar2, 200).Value = vdb.Towns[i].Name;
                        Command.Parameters.Add("Tree", OracleDbType.Decimal).Value = vdb.Towns[i].Tree;
                        Command.Parameters.Add("Ore", OracleDbType.Decimal).Value = vdb.Towns[i].Ore;
                        Command.Parameters.Add("Food", OracleDbType.Decimal).Value = vdb.Towns[i].Food;
                        Command.Parameters.Add("Fish", OracleDbType.Decimal).Value = vdb.Towns[i].Fish;
                        Command.Parameters.Add("Livestock", OracleDbType.Decimal).Value = vdb.Towns[i].Livestock;
                        Command.Parameters.Add("HPop", OracleDbType.Decimal).Value = vdb.Towns[i].HPop;
                        Command.Parameters.Add("MPop", OracleDbType.Decimal).Value = vdb.Towns[i].MPop;
                        Command.Parameters.Add("LPop", OracleDbType.Decimal).Value = vdb.Towns[i].LPop;
                        Command.Parameters.Add("x", OracleDbType.Decimal).Value = vdb.Towns[i].x;
                        Command.Parameters.Add("y", OracleDbType.Decimal).Value = vdb.Towns[i].y;
                        Command.Parameters.Add("Image", OracleDbType.Varchar2, 200).Value = vdb.Towns[i].Image;
                        Command.Parameters.Add("HPopChange", OracleDbType.Decimal).Value = vdb.Towns[i].HPopChange;
                        Command.Parameters.Add("MPopChange", OracleDbType.Decimal).Value = vdb.Towns[i].MPopChange;
                        Command.Parameters.Add("LPopChange", OracleDbType.Decimal).Value = vdb.Towns[i].LPopChange;

                        Command.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("테이블 추가 실패\r\n" + e.ToString());
                        return false;
                    }
                }

                // Companies come after players because each company row carries a PlayerName.
                for (int i = 0; i < vdb.Companys.Count; i++)
                {
                    try
                    {
                        sql = @"INSERT INTO 상단 VALUES ( :Name, :PlayerName, :Gold)";
                        OracleCommand Command = new OracleCommand(sql, odpConn);
                        Command.Parameters.Add("Name", OracleDbType.Varchar2, 200).Value = vdb.Companys[i].Name;
                        Command.Parameters.Add("PlayerName", OracleDbType.Varchar2, 200).Value = vdb.Companys[i].PlayerName;
                        Command.Parameters.Add("Gold", OracleDbType.Decimal).Value = vdb.Companys[i].Gold;

                        Command.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("테이블 추가 실패\r\n" + e.ToString());
                        return false;
                    }
                }

                // Products are inserted before recipes, workshops, markets and trading products,
                // which all refer to a product by name.
                for (int i = 0; i < vdb.Products.Count; i++)
                {
                    try
                    {
                        sql = @"INSERT INTO 상품 VALUES (:Name , :HPopChangePerProduct , :MPopChangePerProduct, :LPopChangePerProduct, :HPopUse, :MPopUse, :LPopUse, :Weight, :Image )";

                        OracleCommand Command = new OracleCommand(sql, odpConn);
                        Command.Parameters.Add("Name", OracleDbType.Varchar2, 200).Value = vdb.Products[i].Name;
                        Command.Parameters.Add("HPopChangePerProduct", OracleDbType.Decimal).Value = vdb.Products[i].HPopChangePerProduct;
                        Command.Parameters.Add("MPopChangePerProduct", OracleDbType.Decimal).Value = vdb.Products[i].MPopChangePerProduct;
                        Command.Parameters.Add("LPopChangePerProduct", OracleDbType.Decimal).Value = vdb.Products[i].LPopChangePerProduct;
                        Command.Parameters.Add("HPopUse", OracleDbType.Decimal).Value = vdb.Products[i].HPopUse;
                        Command.Parameters.Add("MPopUse", OracleDbType.Decimal).Value = vdb.Products[i].MPopUse;
                        Command.Parameters.Add("LPopUse", OracleDbType.Decimal).Value = vdb.Products[i].LPopUse;
                        Command.Parameters.Add("Weight", OracleDbType.Decimal).Value = vdb.Products[i].Weight;
                        Command.Parameters.Add("Image", OracleDbType.Varchar2, 200).Value = vdb.Products[i].Image;

                        Command.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("테이블 추가 실패\r\n" + e.ToString());
                        return false;
                    }
                }

                // Each recipe row pairs a finished product name with a material name, so one
                // product with three materials takes three rows.
                for (int i = 0; i < vdb.Recipes.Count; i++)
                {
                    try
                    {
                        sql = @"INSERT INTO 레시피 VALUES ( :ProductionName, :MaterialName, :Comsumtion, :ManHour , :Cost)";
                        OracleCommand Command = new OracleCommand(sql, odpConn);
                        Command.Parameters.Add("ProductionName", OracleDbType.Varchar2, 200).Value = vdb.Recipes[i].ProductionName;
                        Command.Parameters.Add("MaterialName", OracleDbType.Varchar2, 200).Value = vdb.Recipes[i].MaterialName;
                        Command.Parameters.Add("Comsumtion", OracleDbType.Decimal).Value = vdb.Recipes[i].Comsumtion;
                        Command.Parameters.Add("ManHour", OracleDbType.Decimal).Value = vdb.Recipes[i].ManHour;
                        Command.Parameters.Add("Cost", OracleDbType.Decimal).Value = vdb.Recipes[i].Cost;

                        Command.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("테이블 추가 실패\r\n" + e.ToString());
                        return false;
                    }
                }

                // Builds the command by setting CommandText and Connection one at a time rather
                // than through the constructor. The result is the same as in the other loops.
                for (int i = 0; i < vdb.Workshops.Count; i++)
                {
                    OracleCommand Command = new OracleCommand();

                    try
                    {
                        Command.CommandText = @"INSERT INTO 사업장 VALUES ( :Name, :Company, :TownName, :Workers,  :Product)";
                        Command.Connection = odpConn;

                        Command.Parameters.Add("Name", OracleDbType.Varchar2, 200).Value = vdb.Workshops[i].Name;
                        Command.Parameters.Add("Company", OracleDbType.Varchar2, 200).Value = vdb.Workshops[i].Company;
                        Command.Parameters.Add("TownName", OracleDbType.Varchar2, 200).Value = vdb.Workshops[i].TownName;
                        Command.Parameters.Add("Workers", OracleDbType.Decimal).Value = vdb.Workshops[i].Workers;
                        Command.Parameters.Add("Product", OracleDbType.Varchar2, 200).Value = vdb.Workshops[i].Product;

                        Command.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("테이블 추가 실패\r\n" + e.ToString());
                        return false;
                    }
                }

                // Market rows tie a town name to a product name, so both towns and products must
                // already be in place.
                for (int i = 0; i < vdb.Markets.Count; i++)
                {
                    try
                    {
                        sql = @"INSERT INTO 시장보유량 VALUES ( :TownName, :Product, :Amount, :Price)";
                        OracleCommand Command = new OracleCommand(sql, odpConn);
                        Command.Parameters.Add("TownName", OracleDbType.Varchar2, 200).Value = vdb.Markets[i].TownName;
                        Command.Parameters.Add("Product", OracleDbType.Varchar2, 200).Value = vdb.Markets[i].Product;
                        Command.Parameters.Add("Amount", OracleDbType.Decimal).Value = vdb.Markets[i].Amount;
                        Command.Parameters.Add("Price", OracleDbType.Decimal).Value = vdb.Markets[i].Price;

                        Command.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("테이블 추가 실패\r\n" + e.ToString());
                        return false;
                    }
                }

                // Transport rows are inserted before tradings, whose last column names a
                // transport.
                for (int i = 0; i < vdb.Transportations.Count; i++)
                {
                    try
                    {
                        sql = @"INSERT INTO 이동수단 VALUES ( :Name, :Speed, :Capacity, :CostPerDistance )";
                        OracleCommand Command = new OracleCommand(sql, odpConn);
                        Command.Parameters.Add("Name", OracleDbType.Varchar2, 200).Value = vdb.Transportations[i].Name;
                        Command.Parameters.Add("Speed", OracleDbType.Decimal).Value = vdb.Transportations[i].Speed;
                        Command.Parameters.Add("Capacity", OracleDbType.Decimal).Value = vdb.Transportations[i].Capacity;
                        Command.Parameters.Add("CostPerDistance", OracleDbType.Decimal).Value = vdb.Transportations[i].CostPerDistance;

                        Command.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("테이블 추가 실패\r\n" + e.ToString());
                        return false;
                    }
                }

                // Tradings are keyed by a number and refer to two towns, a company and a
                // transport, all inserted above.
                for (int i = 0; i < vdb.Tradings.Count; i++)
                {
                    try
                    {
                        sql = @"INSERT INTO 상행 VALUES ( :n_Number, :StartTown, :EndTown, :Company, :distance, :transportation )";
                        OracleCommand Command = new OracleCommand(sql, odpConn);
                        Command.Parameters.Add("n_Number", OracleDbType.Decimal).Value = vdb.Tradings[i].Number;
                        Command.Parameters.Add("StartTown", OracleDbType.Varchar2, 200).Value = vdb.Tradings[i].StartTown;
                        Command.Parameters.Add("EndTown", OracleDbType.Varchar2, 200).Value = vdb.Tradings[i].EndTown;
                        Command.Parameters.Add("Company", OracleDbType.Varchar2, 200).Value = vdb.Tradings[i].Company;
                        Command.Parameters.Add("distance", OracleDbType.Decimal).Value = vdb.Tradings[i].distance;
                        Command.Parameters.Add("transportation", OracleDbType.Varchar2, 200).Value = vdb.Tradings[i].transportation;

                        Command.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("테이블 추가 실패\r\n" + e.ToString());
                        return false;
                    }
                }


                // Trading products come last because each one refers both to a trading number and
                // to a product name.
                for (int i = 0; i < vdb.TradingProducts.Count; i++)
                {
                    try
                    {
                        sql = @"INSERT INTO 상행상품 VALUES ( :n_Number, :Product, :Amount )";
                        OracleCommand Command = new OracleCommand(sql, odpConn);
                        Command.Parameters.Add("n_Number", OracleDbType.Decimal).Value = vdb.TradingProducts[i].Number;
                        Command.Parameters.Add("Product", OracleDbType.Varchar2, 200).Value = vdb.TradingProducts[i].Product;
                        Command.Parameters.Add("Amount", OracleDbType.Decimal).Value = vdb.TradingProducts[i].Amount;

                        Command.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("테이블 추가 실패\r\n" + e.ToString());
                        return false;
                    }
                }
            }
            finally
            {
                // Runs on every exit path, whether that is a normal finish, a return false from a
                // catch, or an exception the catches do not stop.
                odpConn.Close();
            }


            // Reached only if every loop finished. Empty collections skip their loops, so an empty
            // VirtualDB returns true without writing anything.
            return true;
        }

        /// <summary>
        /// Updates existing rows by their key columns, one statement per item. ExecuteNonQuery's
        /// affected-row count is ignored, so an item whose key is not in the table changes nothing
        /// and the method still returns true. As with InsertDB, each statement commits by itself,
        /// and the first failure shows a message and returns false.
        /// </summary>
        public Boolean UpdateDB(VirtualDB vdb)
        {
            odpConn.Open();
            try
            {
                string sql = "";
                try
                {
                    // This one try wraps the whole town loop. The first failing town ends the
                    // method just as the per-item catches below do.
                    for (int i = 0; i < vdb.Towns.Count; i++)
                    {
                        // The town name is the key in the WHERE clause and is not itself changed,
                        // so renaming a town takes a delete and a new insert.
                        sql = "UPDATE 마을 SET 나무=:Tree, 광석=:Ore , 곡식=:Food , 어류=:Fish , 가축=:Livestock , 상류층=:HPop , 중산층=:MPop , 서민층=:LPop , 위치X=:x , 위치Y=:y, 이미지=:Image , 상류층인구증감율=:HPopChange , 중산층인구증감율=:MPopChange , 서민층인구증감율=:LPopChange WHERE 마을이름=:Name";
                        OracleCommand Command = new OracleCommand(sql, odpConn);

                        // The parameters are added in the order the placeholders appear, all SET
                        // values first and then the key, because ODP.NET binds by position by
                        // default.
                        Command.Parameters.Add("Tree", OracleDbType.Decimal).Value = vdb.Towns[i].Tree;
                        Command.Parameters.Add("Ore", OracleDbType.Decimal).Value = vdb.Towns[i].Ore;
                        Command.Parameters.Add("Food", OracleDbType.Decimal).Value = vdb.Towns[i].Food;
                        Command.Parameters.Add("Fish", OracleDbType.Decimal).Value = vdb.Towns[i].Fish;
                        Command.Parameters.Add("Livestock", OracleDbType.Decimal).Value = vdb.Towns[i].Livestock;
                        Command.Parameters.Add("HPop", OracleDbType.Decimal).Value = vdb.Towns[i].HPop;
                        Command.Parameters.Add("MPop", OracleDbType.Decimal).Value = vdb.Towns[i].MPop;
                        Command.Parameters.Add("LPop", OracleDbType.Decimal).Value = vdb.Towns[i].LPop;
                        Command.Parameters.Add("x", OracleDbType.Decimal).Value = vdb.Towns[i].x;
                        Command.Parameters.Add("y", OracleDbType.Decimal).Value = vdb.Towns[i].y;
                        Command.Parameters.Add("Image", OracleDbType.Varchar2, 200).Value = vdb.Towns[i].Image;
                        Command.Parameters.Add("HPopChange", OracleDbType.Decimal).Value = vdb.Towns[i].HPopChange;
                        Command.Parameters.Add("MPopChange", OracleDbType.Decimal).Value = vdb.Towns[i].MPopChange;
                        Command.Parameters.Add("LPopChange", OracleDbType.Decimal).Value = vdb.Towns[i].LPopChange;
                        // Name is added last because :Name is the last placeholder, in the WHERE
                        // clause.
                        Command.Parameters.Add("Name", OracleDbType.Varchar2, 200).Value = vdb.Towns[i].Name;

                        // A town with no matching row updates zero rows without any error.
                        Command.ExecuteNonQuery();
                    }
                }
                catch (Exception e)
                {
                    // The outer finally still closes the connection after this return.
                    MessageBox.Show("테이블 업데이트 실패\r\n" + e.ToString());
                    return false;
                }

                for (int i = 0; i < vdb.Products.Count; i++)
                {
                    try
                    {
                        // Products are matched by name alone, so a product's name cannot be
                        // changed through this update.
                        sql = "UPDATE 상품 SET 상류층변화율=:HPopChangePerProduct , 중산층변화율=:MPopChangePerProduct , 서민층변화율=:LPopChangePerProduct , 상류층인당소모율=:HPopUse , 중산층인당소모율=:MPopUse , 하류층인당소모율=:LPopUse , 무게=:Weight , 이미지=:Image WHERE 상품이름=:Name ";
                        OracleCommand Command = new OracleCommand(sql, odpConn);
                        Command.Parameters.Add("HPopChangePerProduct", OracleDbType.Decimal).Value = vdb.Products[i].HPopChangePerProduct;
                        Command.Parameters.Add("MPopChangePerProduct", OracleDbType.Decimal).Value = vdb.Products[i].MPopChangePerProduct;
                        Command.Parameters.Add("LPopChangePerProduct", OracleDbType.Decimal).Value = vdb.Products[i].LPopChangePerProduct;
                        Command.Parameters.Add("HPopUse", OracleDbType.Decimal).Value = vdb.Products[i].HPopUse;
                        Command.Parameters.Add("MPopUse", OracleDbType.Decimal).Value = vdb.Products[i].MPopUse;
                        Command.Parameters.Add("LPopUse", OracleDbType.Decimal).Value = vdb.Products[i].LPopUse;
                        Command.Parameters.Add("Weight", OracleDbType.Decimal).Value = vdb.Products[i].Weight;
                        Command.Parameters.Add("Image", OracleDbType.Varchar2, 200).Value = vdb.Products[i].Image;
                        Command.Parameters.Add("Name", OracleDbType.Varchar2, 200).Value = vdb.Products[i].Name;

                        Command.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("테이블 업데이트 실패\r\n" + e.ToString());
                        return false;
                    }
                }

                for (int i = 0; i < vdb.Workshops.Count; i++)
                {
                    try
                    {
                        // A workshop is identified by three columns together: its name, its owning
                        // company and its town. Only the worker count and the product it makes can
                        // change.
                        sql = "UPDATE 사업장 SET 근로자수=:Workers , 생산품=:Product  WHERE 사업장이름=:Name And 소유상단이름=:Company And 마을이름=:TownName ";
                        OracleCommand Command = new OracleCommand(sql, odpConn);
                        Command.Parameters.Add("Workers", OracleDbType.Decimal).Value = vdb.Workshops[i].Workers;
                        Command.Parameters.Add("Product", OracleDbType.Varchar2, 200).Value = vdb.Workshops[i].Product;
                        Command.Parameters.Add("Name", OracleDbType.Varchar2, 200).Value = vdb.Workshops[i].Name;
                        Command.Parameters.Add("Company", OracleDbType.Varchar2, 200).Value = vdb.Workshops[i].Company;
                        Command.Parameters.Add("TownName", OracleDbType.Varchar2, 200).Value = vdb.Workshops[i].TownName;

                        Command.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("테이블 업데이트 실패\r\n" + e.ToString());
                        return false;
                    }
                }

                for (int i = 0; i < vdb.Markets.Count; i++)
                {
                    try
                    {
                        // A market row is keyed by the town and product pair. Only the amount and
                        // the price are rewritten.
                        sql = "UPDATE 시장보유량 SET 수량=:Amount , 시장가격=:Price  WHERE 마을이름=:TownName And 상품이름=:Product" ;
                        OracleCommand Command = new OracleCommand(sql, odpConn);
                        Command.Parameters.Add("Amount", OracleDbType.Decimal).Value = vdb.Markets[i].Amount;
                        Command.Parameters.Add("Price", OracleDbType.Decimal).Value = vdb.Markets[i].Price;
                        Command.Parameters.Add("TownName", OracleDbType.Varchar2, 200).Value = vdb.Markets[i].TownName;
                        Command.Parameters.Add("Product", OracleDbType.Varchar2, 200).Value = vdb.Markets[i].Product;

                        Command.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("테이블 업데이트 실패\r\n" + e.ToString());
                        return false;
                    }
                }

                for (int i = 0; i < vdb.Companys.Count; i++)
                {
                    try
                    {
                        // Rewrites the owning player name and the gold of the company with this
                        // name.
                        sql = "UPDATE 상단 SET 플레이어이름=:PlayerName , 소지금=:Gold  WHERE 상단이름=:Name";
                        OracleCommand Command = new OracleCommand(sql, odpConn);
                        Command.Parameters.Add("PlayerName", OracleDbType.Varchar2, 200).Value = vdb.Companys[i].PlayerName;
                        Command.Parameters.Add("Gold", OracleDbType.Decimal).Value = vdb.Companys[i].Gold;
                        Command.Parameters.Add("Name", OracleDbType.Varchar2, 200).Value = vdb.Companys[i].Name;

                        Command.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("테이블 업데이트 실패\r\n" + e.ToString());
                        return false;
                    }
                }

                for (int i = 0; i < vdb.Tradings.Count; i++)
                {
                    try
                    {
                        // Tradings are keyed by their number, so the towns, company, distance and
                        // transport can all change in place.
                        sql = "UPDATE 상행 SET 출발마을=:StartTown , 도착마을=:EndTown, 상단이름=:Company , 이동거리=:distance , 이동수단=:transportation WHERE 상행일련번호=:n_Number";
                        OracleCommand Command = new OracleCommand(sql, odpConn);
                        Command.Parameters.Add("StartTown", OracleDbType.Varchar2, 200).Value = vdb.Tradings[i].StartTown;
                        Command.Parameters.Add("EndTown", OracleDbType.Varchar2, 200).Value = vdb.Tradings[i].EndTown;
                        Command.Parameters.Add("Company", OracleDbType.Varchar2, 200).Value = vdb.Tradings[i].Company;
                        Command.Parameters.Add("distance", OracleDbType.Decimal).Value = vdb.Tradings[i].distance;
                        Command.Parameters.Add("transportation", OracleDbType.Varchar2, 200).Value = vdb.Tradings[i].transportation;
                        Command.Parameters.Add("n_Number", OracleDbType.Decimal).Value = vdb.Tradings[i].Number;

                        Command.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("테이블 업데이트 실패\r\n" + e.ToString());
                        return false;
                    }
                }


                for (int i = 0; i < vdb.TradingProducts.Count; i++)
                {
                    try
                    {
                        // Matches on both product and trading number, so only that one product's
                        // amount within that trading changes.
                        sql = "UPDATE 상행상품 SET 수량=:Amount where 상품이름=:Product and 상행일련번호=:n_Number";
                        OracleCommand Command = new OracleCommand(sql, odpConn);
                        Command.Parameters.Add("Amount", OracleDbType.Decimal).Value = vdb.TradingProducts[i].Amount;
                        Command.Parameters.Add("Product", OracleDbType.Varchar2, 200).Value = vdb.TradingProducts[i].Product;
                        Command.Parameters.Add("n_Number", OracleDbType.Decimal).Value = vdb.TradingProducts[i].Number;

                        Command.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("테이블 업데이트 실패\r\n" + e.ToString());
                        return false;
                    }
                }

                for (int i = 0; i < vdb.Transportations.Count; i++)
                {
                    try
                    {
                        // Rewrites speed, capacity and cost per distance of the transport with
                        // this name.
                        sql = "UPDATE 이동수단 SET 이동속도=:Speed , 적재량=:Capacity, 거리당가격=:CostPerDistance  WHERE 이동수단이름=:Name ";
                        OracleCommand Command = new OracleCommand(sql, odpConn);
                        Command.Parameters.Add("Speed", OracleDbType.Decimal).Value = vdb.Transportations[i].Speed;
                        Command.Parameters.Add("Capacity", OracleDbType.Decimal).Value = vdb.Transportations[i].Capacity;
                        Command.Parameters.Add("CostPerDistance", OracleDbType.Decimal).Value = vdb.Transportations[i].CostPerDistance;
                        Command.Parameters.Add("Name", OracleDbType.Varchar2, 200).Value = vdb.Transportations[i].Name;

                        Command.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("테이블 업데이트 실패\r\n" + e.ToString());
                        return false;
                    }
                }

                for (int i = 0; i < vdb.PlayerInfos.Count; i++)
                {
                    try
                    {
                        // Rewrites play time and tick unit for the player with this name.
                        sql = "UPDATE 플레이어 SET 플레이타임=:PlayTime , 틱단위=:TickUnit  WHERE 플레이어이름=:Name ";
                        OracleCommand Command = new OracleCommand(sql, odpConn);
                        Command.Parameters.Add("PlayTime", OracleDbType.Decimal).Value = vdb.PlayerInfos[i].PlayTime;
                        Command.Parameters.Add("TickUnit", OracleDbType.Decimal).Value = vdb.PlayerInfos[i].TickUnit;
                        Command.Parameters.Add("Name", OracleDbType.Varchar2, 200).Value = vdb.PlayerInfos[i].Name;

                        Command.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("테이블 업데이트 실패\r\n" + e.ToString());
                        return false;
                    }
                }

                for (int i = 0; i < vdb.Recipes.Count; i++)
                {
                    try
                    {
                        // A recipe row is keyed by the finished product and material pair, the
                        // same two names it was inserted with.
                        sql = "UPDATE 레시피 SET 재료소모율=:Comsumtion , 인시=:ManHour , 제작임금=:Cost  WHERE 완성품이름=:ProductionName and 재료이름=:MaterialName ";
                        OracleCommand Command = new OracleCommand(sql, odpConn);
                        Command.Parameters.Add("Comsumtion", OracleDbType.Decimal).Value = vdb.Recipes[i].Comsumtion;
                        Command.Parameters.Add("ManHour", OracleDbType.Decimal).Value = vdb.Recipes[i].ManHour;
                        Command.Parameters.Add("Cost", OracleDbType.Decimal).Value = vdb.Recipes[i].Cost;
                        Command.Parameters.Add("ProductionName", OracleDbType.Varchar2, 200).Value = vdb.Recipes[i].ProductionName;
                        Command.Parameters.Add("MaterialName", OracleDbType.Varchar2, 200).Value = vdb.Recipes[i].MaterialName;

                        Command.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("테이블 업데이트 실패\r\n" + e.ToString());
                        return false;
                    }
                }
            }
            finally
            {
                // Closes the connection for the normal finish and for every return false above.
                odpConn.Close();
            }
            return true;
        }

        /// <summary>
        /// Deletes the rows matching each item's key columns and returns false on the first failing
        /// delete. The order is the reverse of InsertDB: rows that carry other rows' names go
        /// before the rows they name.
        /// </summary>
        public Boolean DeleteDB(VirtualDB vdb)
        {
            odpConn.Open();
            try
            {
                string sql = "";
                // Trading products are removed before tradings, and this delete matches on the
                // trading number only, not the product. So the first item with a given number
                // removes every product row of that trading, and later items with the same number
                // delete nothing.
                for (int i = 0; i < vdb.TradingProducts.Count; i++)
                {
                    try
                    {
                        // Oracle accepts DELETE without FROM, so "DELETE table WHERE …" is a valid
                        // statement here.
                        OracleCommand Command = new OracleCommand("DELETE 상행상품 WHERE 상행일련번호=:n_Number ", odpConn);
                        Command.Parameters.Add("n_Number", OracleDbType.Decimal).Value = vdb.TradingProducts[i].Number;

                        Command.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("행 삭제 실패" + ex.ToString());
                        return false;
                    }
                }
                // With their products gone, tradings are deleted by number.
                for (int i = 0; i < vdb.Tradings.Count; i++)
                {
                    try
                    {
                        OracleCommand Command = new OracleCommand("DELETE 상행 WHERE 상행일련번호=:n_Number ", odpConn);
                        Command.Parameters.Add("n_Number", OracleDbType.Decimal).Value = vdb.Tradings[i].Number;

                        Command.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("행 삭제 실패" + ex.ToString());
                        return false;
                    }
                }

                // Transports go once the tradings that name them are deleted.
                for (int i = 0; i < vdb.Transportations.Count; i++)
                {
                    try
                    {
                        OracleCommand Command = new OracleCommand("DELETE 이동수단 WHERE 이동수단이름=:Name ", odpConn);
                        Command.Parameters.Add("Name", OracleDbType.Varchar2, 200).Value = vdb.Transportations[i].Name;

                        Command.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("행 삭제 실패" + ex.ToString());
                        return false;
                    }
                }

                // Market rows are matched on the town and product pair, the same key UpdateDB
                // uses.
                for (int i = 0; i < vdb.Markets.Count; i++)
                {
                    try
                    {
                        OracleCommand Command = new OracleCommand("DELETE 시장보유량 WHERE 마을이름=:TownName And 상품이름=:Product ", odpConn);
                        Command.Parameters.Add("TownName", OracleDbType.Varchar2, 200).Value = vdb.Markets[i].TownName;
                        Command.Parameters.Add("Product", OracleDbType.Varchar2, 200).Value = vdb.Markets[i].Product;

                        Command.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("행 삭제 실패" + ex.ToString());
                        return false;
                    }
                }

                // Workshops are matched on all three identifying columns, so a workshop with the
                // same name in another town or under another company stays.
                for (int i = 0; i < vdb.Workshops.Count; i++)
                {
                    try
                    {
                        OracleCommand Command = new OracleCommand("DELETE 사업장 WHERE 사업장이름=:Name and 소유상단이름=:Company And 마을이름=:TownName", odpConn);
                        Command.Parameters.Add("Name", OracleDbType.Varchar2, 200).Value = vdb.Workshops[i].Name;
                        Command.Parameters.Add("Company", OracleDbType.Varchar2, 200).Value = vdb.Workshops[i].Company;
                        Command.Parameters.Add("TownName", OracleDbType.Varchar2, 200).Value = vdb.Workshops[i].TownName;

                        Command.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("행 삭제 실패" + ex.ToString());
                        return false;
                    }
                }

                // Recipes go before products, since each recipe row names two products.
                for (int i = 0; i < vdb.Recipes.Count; i++)
                {
                    try
                    {
                        OracleCommand Command = new OracleCommand("DELETE 레시피 WHERE 완성품이름=:ProductionName And 재료이름=:MaterialName ", odpConn);
                        Command.Parameters.Add("ProductionName", OracleDbType.Varchar2, 200).Value = vdb.Recipes[i].ProductionName;
                        Command.Parameters.Add("MaterialName", OracleDbType.Varchar2, 200).Value = vdb.Recipes[i].MaterialName;

                        Command.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("행 삭제 실패" + ex.ToString());
                        return false;
                    }
                }

                // By this point markets, workshops, recipes and trading products, which all name
                // products, have been deleted.
                for (int i = 0; i < vdb.Products.Count; i++)
                {
                    try
                    {
                        OracleCommand Command = new OracleCommand("DELETE 상품 WHERE 상품이름=:Name ", odpConn);
                        Command.Parameters.Add("Name", OracleDbType.Varchar2, 200).Value = vdb.Products[i].Name;

                        Command.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("행 삭제 실패" + ex.ToString());
                        return false;
                    }
                }

                // Towns are deleted after the markets, workshops and tradings that name them.
                for (int i = 0; i < vdb.Towns.Count; i++)
                {
                    try
                    {
                        OracleCommand Command = new OracleCommand("DELETE 마을 WHERE 마을이름=:Name ", odpConn);
                        Command.Parameters.Add("Name", OracleDbType.Varchar2, 200).Value = vdb.Towns[i].Name;

                        Command.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("행 삭제 실패" + ex.ToString());
                        return false;
                    }
                }

                // Companies are deleted after workshops and tradings and before the players they
                // name.
                for (int i = 0; i < vdb.Companys.Count; i++)
                {
                    try
                    {
                        OracleCommand Command = new OracleCommand("DELETE 상단 WHERE 상단이름=:Name ", odpConn);
                        Command.Parameters.Add("Name", OracleDbType.Varchar2, 200).Value = vdb.Companys[i].Name;

                        Command.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("행 삭제 실패" + ex.ToString());
                        return false;
                    }
                }

                // Players are deleted last, since company rows carry a player name.
                for (int i = 0; i < vdb.PlayerInfos.Count; i++)
                {
                    try
                    {
                        sql = "DELETE 플레이어 WHERE 플레이어이름=:Name ";
                        OracleCommand Command = new OracleCommand(sql, odpConn);
                        Command.Parameters.Add("Name", OracleDbType.Varchar2, 200).Value = vdb.PlayerInfos[i].Name;

                        Command.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("행 삭제 실패" + ex.ToString());
                        return false;
                    }
                }
                

            }
            finally
            {
                // Closes the connection whether the loops finished, returned false, or threw.
                odpConn.Close();
            }
            return true;
        }

        /// <summary>
        /// Drops the ten tables in the same dependent-first order DeleteDB uses. Each drop has its
        /// own open, empty catch and close, so a drop that fails (for example because the table
        /// does not exist) does not stop the ones after it.
        /// </summary>
        public Boolean ClearDB()
        {
            try
            {
                // Open sits inside the try here, so even a connection failure is swallowed. The
                // method then goes on trying the remaining tables.
                odpConn.Open();
                // DROP TABLE is DDL, which Oracle commits by itself, so a drop cannot be undone
                // once this statement succeeds.
                OracleCommand Command = new OracleCommand("DROP TABLE 상행상품", odpConn);
                Command.ExecuteNonQuery();
            }
            catch (Exception)
            {
            }
            finally
            {
                // Closing after each drop means the next block starts with a freshly opened
                // connection.
                odpConn.Close();
            }
            try
            {
                odpConn.Open();
                OracleCommand Command = new OracleCommand("DROP TABLE 상행", odpConn);
                Command.ExecuteNonQuery();
            }
            catch (Exception)
            {
            }
            finally
            {
                odpConn.Close();
            }
            try
            {
                odpConn.Open();
                OracleCommand Command = new OracleCommand("DROP TABLE 이동수단", odpConn);
                Command.ExecuteNonQuery();
            }
            catch (Exception)
            {
            }
            finally
            {
                odpConn.Close();
            }
            try
            {
                odpConn.Open();
                OracleCommand Command = new OracleCommand("DROP TABLE 시장보유량", odpConn);
                Command.ExecuteNonQuery();
            }
            catch (Exception)
            {
            }
            finally
            {
                odpConn.Close();
            }
            try
            {
                odpConn.Open();
                OracleCommand Command = new OracleCommand("DROP TABLE 사업장", odpConn);
                Command.ExecuteNonQuery();
            }
            catch (Exception)
            {
            }
            finally
            {
                odpConn.Close();
            }
            try
            {
                odpConn.Open();
                OracleCommand Command = new OracleCommand("DROP TABLE 레시피", odpConn);
                Command.ExecuteNonQuery();
            }
            catch (Exception)
            {
            }
            finally
            {
                odpConn.Close();
            }
            try
            {
                odpConn.Open();
                OracleCommand Command = new OracleCommand("DROP TABLE 상품", odpConn);
                Command.ExecuteNonQuery();
            }
            catch (Exception)
            {
            }
            finally
            {
                odpConn.Close();
            }
            try
            {
                odpConn.Open();
                // The town table is dropped after the market, workshop and trading tables that
                // name towns.
                OracleCommand Command = new OracleCommand("DROP TABLE 마을", odpConn);
                Command.ExecuteNonQuery();
            }
            catch (Exception)
            {
            }
            finally
            {
                odpConn.Close();
            }

            try
            {
                odpConn.Open();
                OracleCommand Command = new OracleCommand("DROP TABLE 상단", odpConn);
                Command.ExecuteNonQuery();
            }
            catch (Exception)
            {
            }
            finally
            {
                odpConn.Close();
            }

            try
            {
                odpConn.Open();
                // The player table is dropped last because company rows name players.
                OracleCommand Command = new OracleCommand("DROP TABLE 플레이어", odpConn);
                Command.ExecuteNonQuery();
            }
            catch (Exception)
            {
            }
            finally
            {
                odpConn.Close();
            }

            // Returns true even if every drop failed, so the result says nothing about which
            // tables are gone.
            return true;
        }

        /// <summary>
        /// Runs the statements in ddl.sql one at a time on a single command object. It returns
        /// false on any error, with no message, and true once the whole file has run. Statements
        /// that ran before an error stay applied.
        /// </summary>
        public  Boolean ExecuteDDL()
        {
            try
            {
                odpConn.Open();
                // The relative path resolves against the process's current working directory, not
                // the executable's folder. A missing file throws into the catch, which returns
                // false.
                string[] file = File.ReadAllLines("ddl.sql", Encoding.UTF8);

                OracleCommand cm = new OracleCommand();
                cm.Connection = odpConn;

                string sql = "";
                foreach (string r in file)
                {
                    // Lines that are empty or only whitespace are skipped and are not added to a
                    // statement.
                    if (r.Trim().Length > 0)
                    {
                        // The check runs on the untrimmed line, so only lines whose very first
                        // characters are "--" are skipped. An indented comment line would be
                        // treated as SQL.
                        if (r.StartsWith("--"))
                            continue;
                        else if (r.EndsWith(";"))
                        {
                            // Lines are joined with no separator and the final ";" is removed. For
                            // example, "CREATE TABLE t (", "  id NUMBER" and ");" become "CREATE
                            // TABLE t (  id NUMBER)". Words split across lines therefore need
                            // whitespace at a line's start or end. Because EndsWith is checked on
                            // the untrimmed line, spaces after ";" keep the statement open.
                            sql += r.Substring(0, r.Length - 1);
                            cm.CommandText = sql;
                            // The same command object is reused, with only CommandText changing
                            // between statements.
                            cm.ExecuteNonQuery();
                            // Resetting starts the next statement. Any text left after the last
                            // terminated line is never run.
                            sql = "";
                        }
                        else
                            sql += r;
                    }
                }
            }
            catch
            {
                // The bare catch turns every failure, whether file, connection or SQL, into false
                // and shows no message.
                return false;
            }
            finally
            {
                // The connection is closed even when the file could not be read.
                odpConn.Close();
            }

            return true;
        }

        /// <summary>
        /// Runs dml.sql with the same line parser as ExecuteDDL: blank and "--" lines skipped,
        /// lines joined until one ends with ";". Statements that succeeded before a failure remain,
        /// since each commits by itself.
        /// </summary>
        public Boolean ExecuteDML()
        {
            try
            {
                odpConn.Open();
                // This is also read from the current working directory. A missing file gives
                // false.
                string[] file = File.ReadAllLines("dml.sql", Encoding.UTF8);

                OracleCommand cm = new OracleCommand();
                cm.Connection = odpConn;

                string sql = "";
                foreach (string r in file)
                {
                    if (r.Trim().Length > 0)
                    {
                        if (r.StartsWith("--"))
                            continue;
                        else if (r.EndsWith(";"))
                        {
                            // As in ExecuteDDL, lines are joined without spaces, so a statement
                            // spanning lines needs its own whitespace at line boundaries.
                            sql += r.Substring(0, r.Length - 1);
                            cm.CommandText = sql;
                            cm.ExecuteNonQuery();
                            sql = "";
                        }
                        else
                            sql += r;
                    }
                }
            }
            catch
            {
                // Any failure returns false silently, and the finally still closes the connection.
                return false;
            }
            finally
            {
                odpConn.Close();
            }
            return true;
        }

        /// <summary>
        /// Loads every table into a new VirtualDB and returns it. Each Fill method opens and closes
        /// the connection itself and shows its own failure message, so one table failing leaves
        /// that collection empty or partly filled while the others still load.
        /// </summary>
        public VirtualDB GetVDB()
        {
            // A new object is assigned before filling, so the Fill methods, which append to
            // ReturnVDB, never add to rows from an earlier load.
            ReturnVDB = new VirtualDB();

            FillTown();
            FillProduct();
            FillWorkshop();
            FillMarket();
            FillCompany();
            FillTrading();
            FillTradingProduct();
            FillTransportation();
            FillPlayerInfo();
            FillRecipe();

            // Returned even if some Fill methods failed. An empty collection cannot be told apart
            // from an empty table.
            return ReturnVDB;
        }

        /// <summary>
        /// Reads every town row into ReturnVDB.Towns. GetVDB must have assigned ReturnVDB first, or
        /// the Add call throws into the catch.
        /// </summary>
        private void FillTown()
        {
            try
            {
                odpConn.Open();
                // SELECT * is read by index below, so the table's column order must match the
                // positions used here and the positional VALUES list in InsertDB.
                OracleCommand Command = new OracleCommand("SELECT * FROM 마을", odpConn);
                OracleDataReader reader = Command.ExecuteReader();

                while (reader.Read())
                {
                    // Numeric columns come back as decimal and are converted. A NULL in a numeric
                    // column throws from Convert, the catch shows the message, and towns read
                    // before that row stay in the list. Convert.ToInt32 on x and y rounds
                    // fractions to the nearest integer, with ties to even, so 2.5 becomes 2 and
                    // 3.5 becomes 4.
                    ReturnVDB.Towns.Add(new Town
                    {
                        Name = Convert.ToString(reader.GetValue(0)),
                        Tree = Convert.ToDouble(reader.GetValue(1)),
                        Ore = Convert.ToDouble(reader.GetValue(2)),
                        Food = Convert.ToDouble(reader.GetValue(3)),
                        Fish = Convert.ToDouble(reader.GetValue(4)),
                        Livestock = Convert.ToDouble(reader.GetValue(5)),
                        HPop = Convert.ToDouble(reader.GetValue(6)),
                        MPop = Convert.ToDouble(reader.GetValue(7)),
                        LPop = Convert.ToDouble(reader.GetValue(8)),
                        x = Convert.ToInt32(reader.GetValue(9)),
                        y = Convert.ToInt32(reader.GetValue(10)),
                        Image = Convert.ToString(reader.GetValue(11)),
                        HPopChange = Convert.ToDouble(reader.GetValue(12)),
                        MPopChange = Convert.ToDouble(reader.GetValue(13)),
                        LPopChange = Convert.ToDouble(reader.GetValue(14))
                    });
                }
            }
            catch (Exception ex)
            {
                // Only the stack trace is shown, not the exception message, so the cause must be
                // read from the trace.
                MessageBox.Show("상품 테이블을 가져오는데 실패하였습니다.\n" + ex.StackTrace);
            }
            finally
            {
                odpConn.Close();
            }
        }

        /// <summary>
        /// Reads every product row into ReturnVDB.Products by column position, in the same
        /// nine-column order InsertDB writes.
        /// </summary>
        private void FillProduct()
        {
            try
            {
                odpConn.Open();
                OracleCommand Command = new OracleCommand("SELECT * FROM 상품", odpConn);
                OracleDataReader reader = Command.ExecuteReader();

                while (reader.Read())
                {
                    ReturnVDB.Products.Add(new Product
                    {
                        Name = Convert.ToString(reader.GetValue(0)),
                        HPopChangePerProduct = Convert.ToDouble(reader.GetValue(1)),
                        MPopChangePerProduct = Convert.ToDouble(reader.GetValue(2)),
                        LPopChangePerProduct = Convert.ToDouble(reader.GetValue(3)),
                        HPopUse = Convert.ToDouble(reader.GetValue(4)),
                        MPopUse = Convert.ToDouble(reader.GetValue(5)),
                        LPopUse = Convert.ToDouble(reader.GetValue(6)),
                        Weight = Convert.ToDouble(reader.GetValue(7)),
                        Image = Convert.ToString(reader.GetValue(8))
                    });
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("상품 테이블을 가져오는데 실패하였습니다.\n" + ex.StackTrace);
            }
            finally
            {
                odpConn.Close();
            }
        }

        /// <summary>
        /// Reads workshops. Workers is converted with Convert.ToInt32, so a fractional stored count
        /// is rounded to the nearest integer, with ties to even.
        /// </summary>
        private void FillWorkshop()
        {
            try
            {
                odpConn.Open();
                OracleCommand Command = new OracleCommand("SELECT * FROM 사업장", odpConn);
                OracleDataReader reader = Command.ExecuteReader();

                while (reader.Read())
                {
                    ReturnVDB.Workshops.Add(new Workshop
                    {
                        Name = Convert.ToString(reader.GetValue(0)),
                        Company = Convert.ToString(reader.GetValue(1)),
                        TownName = Convert.ToString(reader.GetValue(2)),
                        Workers = Convert.ToInt32(reader.GetValue(3)),
                        Product = Convert.ToString(reader.GetValue(4))
                    });
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("사업장 테이블을 가져오는데 실패하였습니다.\n" + ex.StackTrace);
            }
            finally
            {
                odpConn.Close();
            }
        }

        /// <summary>
        /// Reads market rows into ReturnVDB.Markets. Unlike the other Fill methods, its failure
        /// message shows the whole exception text, not only the stack trace.
        /// </summary>
        private void FillMarket()
        {
            try
            {
                odpConn.Open();
                OracleCommand Command = new OracleCommand("SELECT * FROM 시장보유량", odpConn);
                OracleDataReader reader = Command.ExecuteReader();

                while (reader.Read())
                {
                    ReturnVDB.Markets.Add(new Market
                    {
                        TownName = Convert.ToString(reader.GetValue(0)),
                        Product = Convert.ToString(reader.GetValue(1)),
                        Amount = Convert.ToDouble(reader.GetValue(2)),
                        Price = Convert.ToDouble(reader.GetValue(3))
                    });
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("시장보유량 테이블을 가져오는데 실패하였습니다.\n" + ex.ToString());
            }
            finally
            {
                odpConn.Close();
            }
        }

        /// <summary>
        /// Reads each company's name, owning player name and gold into ReturnVDB.Companys.
        /// </summary>
        private void FillCompany()
        {
            try
            {
                odpConn.Open();
                OracleCommand Command = new OracleCommand("SELECT * FROM 상단", odpConn);
                OracleDataReader reader = Command.ExecuteReader();

                while (reader.Read())
                {
                    ReturnVDB.Companys.Add(new Company
                    {
                        Name = Convert.ToString(reader.GetValue(0)),
                        PlayerName = Convert.ToString(reader.GetValue(1)),
                        Gold = Convert.ToDouble(reader.GetValue(2))
                    });
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("상단 테이블을 가져오는데 실패하였습니다.\n" + ex.StackTrace);
            }
            finally
            {
                odpConn.Close();
            }
        }

        /// <summary>
        /// Reads tradings. The number goes through Convert.ToInt32, so a stored number beyond the
        /// Int32 range throws an OverflowException into the catch.
        /// </summary>
        private void FillTrading()
        {
            try
            {
                odpConn.Open();
                OracleCommand Command = new OracleCommand("SELECT * FROM 상행", odpConn);
                OracleDataReader reader = Command.ExecuteReader();

                while (reader.Read())
                {
                    ReturnVDB.Tradings.Add(new Trading
                    {
                        Number = Convert.ToInt32(reader.GetValue(0)),
                        StartTown = Convert.ToString(reader.GetValue(1)),
                        EndTown = Convert.ToString(reader.GetValue(2)),
                        Company = Convert.ToString(reader.GetValue(3)),
                        distance = Convert.ToDouble(reader.GetValue(4)),
                        transportation = Convert.ToString(reader.GetValue(5))
                    });
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("상행 테이블을 가져오는데 실패하였습니다.\n" + ex.StackTrace);
            }
            finally
            {
                odpConn.Close();
            }
        }

        /// <summary>
        /// Reads the rows that link a trading number to a product and amount. Several rows can
        /// share one number, one per product.
        /// </summary>
        private void FillTradingProduct()
        {
            try
            {
                odpConn.Open();
                OracleCommand Command = new OracleCommand("SELECT * FROM 상행상품", odpConn);
                OracleDataReader reader = Command.ExecuteReader();

                while (reader.Read())
                {
                    ReturnVDB.TradingProducts.Add(new TradingProduct
                    {
                        Number = Convert.ToInt32(reader.GetValue(0)),
                        Product = Convert.ToString(reader.GetValue(1)),
                        Amount = Convert.ToDouble(reader.GetValue(2))
                    });
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("상행상품 테이블을 가져오는데 실패하였습니다.\n" + ex.StackTrace);
            }
            finally
            {
                odpConn.Close();
            }
        }

        /// <summary>
        /// Reads each transport's name, speed, capacity and cost per distance into
        /// ReturnVDB.Transportations.
        /// </summary>
        private void FillTransportation()
        {
            try
            {
                odpConn.Open();
                OracleCommand Command = new OracleCommand("SELECT * FROM 이동수단", odpConn);
                OracleDataReader reader = Command.ExecuteReader();

                while (reader.Read())
                {
                    ReturnVDB.Transportations.Add(new Transportation
                    {
                        Name = Convert.ToString(reader.GetValue(0)),
                        Speed = Convert.ToDouble(reader.GetValue(1)),
                        Capacity = Convert.ToDouble(reader.GetValue(2)),
                        CostPerDistance = Convert.ToDouble(reader.GetValue(3))
                    });
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("이동수단 테이블을 가져오는데 실패하였습니다.\n" + ex.StackTrace);
            }
            finally
            {
                odpConn.Close();
            }
        }

        /// <summary>
        /// Reads player rows. PlayTime and TickUnit are converted with Convert.ToInt32, which
        /// rounds fractions and throws on values outside the Int32 range.
        /// </summary>
        private void FillPlayerInfo()
        {
            try
            {
                odpConn.Open();
                OracleCommand Command = new OracleCommand("SELECT * FROM 플레이어", odpConn);
                OracleDataReader reader = Command.ExecuteReader();

                while (reader.Read())
                {
                    ReturnVDB.PlayerInfos.Add(new PlayerInfo
                    {
                        Name = Convert.ToString(reader.GetValue(0)),
                        PlayTime = Convert.ToInt32(reader.GetValue(1)),
                        TickUnit = Convert.ToInt32(reader.GetValue(2))
                    });
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("플레이어 테이블을 가져오는데 실패하였습니다.\n" + ex.StackTrace);
            }
            finally
            {
                odpConn.Close();
            }
        }

        /// <summary>
        /// Reads recipes. ManHour and Cost become integers with Convert.ToInt32, so a stored cost
        /// of 12.5 comes back as 12, while Comsumtion keeps its fraction as a double.
        /// </summary>
        private void FillRecipe()
        {
            try
            {
                odpConn.Open();
                OracleCommand Command = new OracleCommand("SELECT * FROM 레시피", odpConn);
                OracleDataReader reader = Command.ExecuteReader();

                while (reader.Read())
                {
                    ReturnVDB.Recipes.Add(new Recipe
                    {
                        ProductionName = Convert.ToString(reader.GetValue(0)),
                        MaterialName = Convert.ToString(reader.GetValue(1)),
                        Comsumtion = Convert.ToDouble(reader.GetValue(2)),
                        ManHour = Convert.ToInt32(reader.GetValue(3)),
                        Cost = Convert.ToInt32(reader.GetValue(4))
                    });
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("레시피 테이블을 가져오는데 실패하였습니다.\n" + ex.StackTrace);
            }
            finally
            {
                // Closes the connection after the last table load, success or not. This also ends
                // the reader, which is not closed on its own.
                odpConn.Close();
            }
        }
    }
}
