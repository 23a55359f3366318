using System;
using System.Collections.Generic;
using System.Linq;
using SolriVex.PracticeManagement.ApplicationService.Diary;
using SolriVex.PracticeManagement.ApplicationService.Exception;
using SolriVex.PracticeManagement.DataSets;
using Xunit;

namespace SolriVex.PracticeManagement.ApplicationService.Tests
{
    /// <summary>DiaryManager over the SQL stand-in: appointments saved, searched, transferred and deleted.</summary>
    [Collection("database")]
    public class DiaryTests
    {
        private readonly DiaryManager _manager = new DiaryManager();

        public DiaryTests(SqlServerFixture db)
        {
            db.Execute("INSERT OR IGNORE INTO Resources (re_res_no, re_office) VALUES ('I31D1', 'I31DU'), ('I31D2', 'I31DU'), ('I31D3', 'I31DX')");
        }

        private int Add(string officer, int matter, DateTime start)
        {
            var ds = _manager.GetNewDiaryRecord();
            var row = ds.Diary[0];
            row.di_officer = officer;
            row.di_matter = matter;
            row.di_date = start;
            row.di_date_to = start.AddHours(1);
            row.di_details7 = "Conference";
            _manager.UpdateDiary(ds, "I31D1");
            return ds.Diary[0].di_ID;
        }

        [Fact]
        public void Appointments_are_saved_searched_and_deleted_and_a_stale_or_userless_save_is_refused()
        {
            var day = DateTime.Today.AddDays(400);
            int a = Add("I31D1", 31200, day.AddHours(14)), b = Add("I31D1", 31201, day.AddHours(9)), c = Add("I31D2", 31200, day.AddDays(1).AddHours(9));

            Assert.Equal(new[] { b, a }, _manager.SearchByAuthor("I31D1", day, "Y", 0).Diary.Select(d => d.di_ID));
            Assert.Equal(new[] { a, c }, _manager.SearchByMatterNo(31200, day, "N", 0).Diary.Select(d => d.di_ID));
            Assert.Equal(new[] { a }, _manager.SearchByMatterNo(31200, day, "N", 1).Diary.Select(d => d.di_ID));
            Assert.Equal(new[] { b, a }, _manager.SearchByWorkUnit("I31DU", day, "Y", 0).Diary.Select(d => d.di_ID));

            var read = _manager.GetDiaryRecord(a);
            Assert.Equal("I31D1", read.Diary[0].di_ins_usr);
            read.Diary[0].di_location = "Court 3";
            _manager.UpdateDiary(read, "I31D2");
            read.Diary[0].di_location = "Court 4";
            _manager.UpdateDiary(read, "I31D2");
            var stale = _manager.GetDiaryRecord(a);
            stale.Diary[0].di_act_date = stale.Diary[0].di_act_date.AddSeconds(-1);
            stale.Diary[0].di_location = "Court 5";
            Assert.Throws<ServiceException>(() => _manager.UpdateDiary(stale, "I31D2"));
            Assert.Throws<ArgumentNullException>(() => _manager.UpdateDiary(stale, ""));
            Assert.Equal(new[] { "Court 4", "I31D2" }, new[] { _manager.GetDiaryRecord(a).Diary[0].di_location, _manager.GetDiaryRecord(a).Diary[0].di_act_user });

            var delete = new DeleteDataSet();
            delete.Delete.AddDeleteRow(b, DateTime.Now, "I31D1");
            _manager.DeleteDiary(delete);
            Assert.Throws<ServiceException>(() => _manager.GetDiaryRecord(b));
        }

        [Fact]
        public void Transferring_appointments_moves_them_all_or_none()
        {
            var day = DateTime.Today.AddDays(410);
            int a = Add("I31D3", 31210, day.AddHours(9)), b = Add("I31D3", 31210, day.AddHours(11));

            Assert.Throws<ServiceException>(() => _manager.TransferAppointments(new List<int> { a, 319999 }, "I31D1", "I31D2"));
            Assert.Equal(new[] { a, b }, _manager.SearchByAuthor("I31D3", day, "Y", 0).Diary.Select(d => d.di_ID));

            _manager.TransferAppointments(new List<int> { a, b }, "I31D1", "I31D2");
            Assert.Empty(_manager.SearchByAuthor("I31D3", day, "Y", 0).Diary);
            Assert.Equal(new[] { a, b }, _manager.SearchByAuthor("I31D2", day, "Y", 0).Diary.Select(d => d.di_ID));
        }
    }
}
