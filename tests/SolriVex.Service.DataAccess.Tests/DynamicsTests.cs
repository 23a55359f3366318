using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SolriVex.Service.DataAccess.Exceptions;
using Xunit;

namespace SolriVex.Service.DataAccess.Tests
{
    /// <summary>
    /// Dynamics over Parameters rows, with procedures in the service's p_id / p_action / p_userid form and the
    /// table's field properties (ZLM_Properties) aliasing Par_Code, Par_Descript and the flag Par_Flag.
    /// </summary>
    public class DynamicsTests : IClassFixture<SqlServerFixture>
    {
        private readonly SqlServerFixture _db;

        public DynamicsTests(SqlServerFixture db)
        {
            _db = db;
            Procedure("usp_test_par_add", "@p_id varchar OUTPUT", "@p_action varchar", "@p_userid varchar", "@ChangeDate datetime",
                "@Par_Type varchar", "@Par_Code varchar", "@Par_Descript varchar", "@Par_Flag varchar",
                "INSERT INTO Parameters (Par_Type, Par_Code, Par_Descript, Par_Flag, par_act_date, par_act_usr) "
                + "SELECT @Par_Type, @Par_Code, @Par_Descript, @Par_Flag, @ChangeDate, @p_userid WHERE @p_action = 'Add';"
                + "SELECT CAST(last_insert_rowid() AS TEXT) AS \"@p_id\";");
            Procedure("usp_test_par_get", "@p_userid varchar", "@Par_Type varchar",
                "SELECT Par_ID, Par_Code, Par_Descript, Par_Flag FROM Parameters WHERE Par_Type = @Par_Type ORDER BY Par_Code;");
            Procedure("usp_test_par_get_by_id", "@p_id varchar", "@p_userid varchar",
                "SELECT Par_ID, Par_Code, Par_Descript, Par_Flag FROM Parameters WHERE Par_ID = @p_id;");
            Procedure("usp_test_par_update", "@p_id varchar", "@p_action varchar", "@p_userid varchar", "@Par_Descript varchar", "@Par_Flag varchar",
                "UPDATE Parameters SET Par_Descript = @Par_Descript, Par_Flag = @Par_Flag, par_act_usr = @p_userid "
                + "WHERE Par_ID = @p_id AND @p_action = 'Update';");
            Procedure("usp_test_par_delete", "@p_id varchar", "@p_userid varchar", "@p_changedate datetime",
                "DELETE FROM Parameters WHERE Par_ID = @p_id AND par_act_date = @p_changedate;"
                + "SELECT 'The record was changed by another user' AS \"@error\" WHERE changes() = 0;");
            _db.Execute("DELETE FROM ZLM_Properties WHERE lm_table = 'Parameters'");
            foreach (var (column, field, flag) in new[] { ("Par_Code", "code", "N"), ("Par_Descript", "description", "N"), ("Par_Flag", "active", "Y") })
            {
                _db.Execute("INSERT INTO ZLM_Properties (lm_name, lm_table, lm_service_field_name, lm_flag_field) VALUES (@c, 'Parameters', @f, @y)",
                    ("@c", column), ("@f", field), ("@y", flag));
            }
        }

        private void Procedure(string name, params string[] lines)
        {
            File.WriteAllText(Path.Combine(_db.SqlFolder, "procedures", name + ".sql"),
                string.Join("\n", lines.Take(lines.Length - 1).Select(l => "-- " + l)) + "\n" + lines.Last());
        }

        private static Dynamics Dao(string user) => new Dynamics(user, new DynamicsConfig
        {
            AddProc = "usp_test_par_add", GetProc = "usp_test_par_get", GetByIdProc = "usp_test_par_get_by_id",
            UpdateProc = "usp_test_par_update", DeleteProc = "usp_test_par_delete", TableForMetaMapping = "Parameters",
        });

        private string Insert(string type, string code, string flag, DateTime changed)
        {
            _db.Execute("INSERT INTO Parameters (Par_Type, Par_Code, Par_Descript, Par_Flag, par_act_date) VALUES (@t, @c, 'Old', @f, @d)",
                ("@t", type), ("@c", code), ("@f", flag), ("@d", changed));
            return Row("SELECT Par_ID FROM Parameters WHERE Par_Type = @a AND Par_Code = @b", type, code)[0].ToString();
        }

        private object[] Row(string sql, params object[] args)
        {
            using (var conn = new SqlConnection(_db.ConnectionString))
            using (var cmd = new SqlCommand(sql, conn))
            {
                cmd.Parameters.AddWithValue("@a", args[0]);
                if (args.Length > 1) cmd.Parameters.AddWithValue("@b", args[1]);
                conn.Open();
                using (var reader = cmd.ExecuteReader())
                {
                    if (!reader.Read()) return null;
                    var values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    return values;
                }
            }
        }

        [Fact]
        public void Add_passes_named_and_aliased_fields_with_flags_as_Y_and_returns_the_new_id()
        {
            var id = Dao("JS").Add(JObject.Parse("{ Par_Type: 'A1', code: 'X', description: 'Added', active: true }"));

            var row = Row("SELECT Par_Type, Par_Code, Par_Descript, Par_Flag, par_act_usr, par_act_date FROM Parameters WHERE Par_ID = @a", id);
            Assert.Equal(new object[] { "A1", "X", "Added", "Y", "JS" }, row.Take(5));
            Assert.NotEqual(DBNull.Value, row[5]);
        }

        [Fact]
        public void Add_without_a_value_for_a_declared_parameter_is_refused()
        {
            var e = Assert.Throws<ApplicationException>(() => Dao("JS").Add(JObject.Parse("{ Par_Type: 'A2', description: 'No code' }")));
            Assert.Equal("Under-post exception, input missing value for key 'Par_Code'.", e.Message);
        }

        [Fact]
        public void Get_renames_columns_to_service_fields_and_turns_flags_into_bools()
        {
            Insert("G1", "A", "Y", DateTime.Now);
            Insert("G1", "B", "n", DateTime.Now);

            var rows = Dao("JS").Get(new[] { new KeyValuePair<string, object>("Par_Type", "G1") }).Cast<JObject>().ToList();

            Assert.Equal(new[] { "Par_ID", "code", "description", "active" }, rows[0].Properties().Select(p => p.Name));
            Assert.Equal(new[] { "A", "B" }, rows.Select(r => (string)r["code"]));
            Assert.Equal(new[] { true, false }, rows.Select(r => (bool)r["active"]));
        }

        [Fact]
        public void Update_writes_the_record_of_the_id_which_get_by_id_reads_back()
        {
            var id = Insert("U1", "A", "Y", DateTime.Now);

            Dao("JS").Update(JObject.FromObject(new { id, description = "New", active = false }));

            var row = Assert.Single(Dao("JS").Get(id));
            Assert.Equal("New", (string)row["description"]);
            Assert.False((bool)row["active"]);
        }

        [Fact]
        public void Delete_removes_the_record_only_for_its_change_date()
        {
            var changed = new DateTime(2024, 5, 1, 10, 0, 0);
            var id = Insert("D1", "A", "N", changed);

            var e = Assert.Throws<DataLayerException>(() => Dao("JS").Delete(id, changed.AddDays(1)));
            Assert.Equal("The record was changed by another user", Assert.IsType<SqlException>(e.InnerException).Errors[0].Message);
            Assert.NotNull(Row("SELECT Par_ID FROM Parameters WHERE Par_ID = @a", id));

            Dao("JS").Delete(id, changed);
            Assert.Null(Row("SELECT Par_ID FROM Parameters WHERE Par_ID = @a", id));
        }
    }
}
