/*
 * Keeps an in-memory record of which inspection photos have been uploaded for each pair of JYLSH
 * and JCCS values, and reports whether every photo marked required for a given RLZL is present.
 * The constructor builds a DataTable with key columns JYLSH and JCCS plus one "NAME_<code>" column
 * per photo code, and it keeps a per-code table of requirement flags. Callers use the methods in
 * this order: UpdatePhotoStatus for each uploaded photo, CheckPhotoUploadFinish to test
 * completeness, and FinishPhoto to drop the record. The three methods share the table under one
 * lock, and each failure leaves a message that ErrorInfo returns once.
 */
using System;
using System.Data;
using System.Linq;

namespace DataModel
{
    public class OutLookCheckPhotos
    {
        /// <summary>
        /// Latest failure message, overwritten by each failing call; ErrorInfo empties it again
        /// when it is read.
        /// </summary>
        private string error_info = "";
        /// <summary>
        /// Set to true when the constructor finishes without an exception, including the case where
        /// no photos are configured.
        /// </summary>
        private bool _photo_data_status;
        public bool PhotoDataStatus
        {
            get { return _photo_data_status; }
        }

        /// <summary>
        /// The constructor sets this to false when the photos array is null or has zero rows, and
        /// CheckPhotoUploadFinish then reports success without consulting the table.
        /// </summary>
        private bool _is_need_upload_photo = true;
        public bool IsNeedUploadPhoto
        {
            get { return _is_need_upload_photo; }
        }

        public string ErrorInfo
        {
            // Read-and-clear: a second read with no failure in between returns an empty string.
            get { lock (locker) { var info = error_info; error_info = ""; return info; } }
        }

        /// <summary>
        /// Guards dt_photo_data and error_info in the three public methods, so updates, checks and
        /// removals for different inspections don't interleave.
        /// </summary>
        private object locker = new object();

        /// <summary>
        /// One row per JYLSH/JCCS pair; each NAME_ cell holds the uploaded file path, or stays
        /// DBNull until that code is uploaded.
        /// </summary>
        private DataTable dt_photo_data;
        /// <summary>
        /// Layout per row: [code, flag used when RLZL is "A", flag used for any other RLZL]; a flag
        /// of "1" marks the photo as required.
        /// </summary>
        private string[,] photo_limit;
        /// <summary>
        /// Each row of photos needs at least four columns: column 0 is the code and columns 2 and 3
        /// are the flags, while column 1 is not read; a repeated code makes Columns.Add throw,
        /// which lands in the catch below with PhotoDataStatus false.
        /// </summary>
        public OutLookCheckPhotos(string[,] photos)
        {
            try
            {
                if (photos != null)
                {
                    int row_count = photos.GetLength(0);

                    if (row_count > 0)
                    {
                        dt_photo_data = new DataTable();
                        // The key columns are added first, so the photo code columns start at
                        // index 2.
                        dt_photo_data.Columns.Add("JYLSH", Type.GetType("System.String"));
                        dt_photo_data.Columns.Add("JCCS", Type.GetType("System.String"));
                        // photo_limit rows follow the same order as the photos rows, and
                        // CheckPhotoUploadFinish matches them to columns by code, not by position.
                        photo_limit = new string[row_count, 3];
                        for (int i = 0; i < row_count; i++)
                        {
                            dt_photo_data.Columns.Add("NAME_" + photos[i, 0], Type.GetType("System.String"));
                            photo_limit[i, 0] = photos[i, 0];
                            photo_limit[i, 1] = photos[i, 2];
                            photo_limit[i, 2] = photos[i, 3];
                        }
                        _is_need_upload_photo = true;
                    }
                    else
                    {
                        _is_need_upload_photo = false;
                    }
                }
                else
                {
                    _is_need_upload_photo = false;
                }
                // Reached on the null and empty paths too, so a status of true alone does not mean
                // any photos are expected.
                _photo_data_status = true;
            }
            catch (Exception ex)
            {
                error_info = ex.Message;
                _photo_data_status = false;
            }
        }

        //上传一张外检照片之后，更新状态
        public bool UpdatePhotoStatus(string jylsh, string jccs, string photo_code, string photo_full_path)
        {
            // The lock also covers the writes to error_info, so a message belongs to the call that
            // failed.
            lock(locker)
            {
                try
                {
                    if (dt_photo_data != null)
                    {
                        // Only codes given to the constructor are accepted; any other code is
                        // rejected without touching the table.
                        if (dt_photo_data.Columns.Contains("NAME_" + photo_code))
                        {
                            // The filter matches JYLSH and JCCS as exact strings, and only the
                            // first matching row is used.
                            DataRow[] rows = dt_photo_data.Select("JYLSH = '" + jylsh + "' and JCCS = '" + jccs + "'");
                            if (rows != null && rows.Count() > 0)
                            {
                                //已经存在
                                rows[0]["NAME_" + photo_code] = photo_full_path;
                            }
                            else
                            {
                                //不存在
                                DataRow row = dt_photo_data.NewRow();
                                // A new row gets only this one path, and its other photo cells
                                // stay DBNull until their own uploads arrive.
                                row["JYLSH"] = jylsh;
                                row["JCCS"] = jccs;
                                row["NAME_" + photo_code] = photo_full_path;
                                dt_photo_data.Rows.Add(row);
                            }
                            return true;
                        }
                        else
                        {
                            error_info = "外检照片过程数据缓存表未包含照片代码:" + photo_code;
                            return false;
                        }
                    }
                    else
                    {
                        error_info = "外检照片过程数据缓存表还未正常初始化";
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    error_info = "更新外检照片状态出错：" + ex.Message;
                    return false;
                }
            }
        }

        //查询是否完成所有外检照片
        public bool CheckPhotoUploadFinish(string jylsh, string jccs, string rlzl)
        {
            // This short-circuit runs before the lock and before the table is checked, so it also
            // succeeds when the constructor saw no photos.
            if (!_is_need_upload_photo) return true;

            lock(locker)
            {
                try
                {
                    if (dt_photo_data != null)
                    {
                        DataRow[] rows = dt_photo_data.Select("JYLSH = '" + jylsh + "' and JCCS = '" + jccs + "'");
                        if (rows != null && rows.Count() > 0)
                        {
                            //已经存在
                            bool all_required_uploaded = true;
                            // Every column is scanned, including JYLSH and JCCS, which are always
                            // filled on an existing row and so never count as missing.
                            for (int i = 0; i < dt_photo_data.Columns.Count; i++)
                            {
                                // An unset cell holds DBNull, whose ToString() is "", so it is
                                // caught by the empty-string test.
                                if (rows[0][i] == null || rows[0][i].ToString() == "")
                                {
                                    for (int j = 0; j < photo_limit.GetLength(0); j++)
                                    {
                                        if (dt_photo_data.Columns[i].ColumnName.Replace("NAME_", "") == photo_limit[j, 0])
                                        {
                                            // Example: for the limit row {"P1", "1", "0"}, an
                                            // empty NAME_P1 blocks completion when RLZL is "A" but
                                            // is ignored for "B".
                                            string code_limit = rlzl == "A" ? photo_limit[j, 1] : photo_limit[j, 2];
                                            if (code_limit == "1")//1 为必导
                                            {
                                                all_required_uploaded = false;
                                                // This exits only the inner loop, and the outer scan
                                                // continues; a single required gap is enough to make
                                                // the result false.
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            if (all_required_uploaded)
                            {
                                return true;
                            }
                            else
                            {
                                error_info = "当前查询检验流水号及检验次数的记录还未完成所有照片上传";
                                return false;
                            }
                        }
                        else
                        {
                            error_info = "外检照片上传记录过程数据缓存表无当前查询检验流水号及检验次数的记录";
                            return false;
                        }
                    }
                    else
                    {
                        error_info = "外检照片上传记录过程数据缓存表还未正常初始化";
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    error_info = "校验外检照片上传完成状态出错：" + ex.Message;
                    return false;
                }
            }
        }

        //完成所需外检照片
        public bool FinishPhoto(string jylsh, string jccs)
        {
            lock (locker)
            {
                try
                {
                    if (dt_photo_data != null)
                    {
                        // Removes the first matching row only; after this, CheckPhotoUploadFinish
                        // for the same pair fails with the no-record message, and a later
                        // UpdatePhotoStatus starts a fresh row.
                        DataRow[] rows = dt_photo_data.Select("JYLSH = '" + jylsh + "' and JCCS = '" + jccs + "'");
                        if (rows != null && rows.Count() > 0)
                        {
                            //已经存在
                            dt_photo_data.Rows.Remove(rows[0]);
                            return true;
                        }
                        else
                        {
                            error_info = "JYLSH：" + jylsh + "|JCCS：" + jccs + "记录不存在";
                            return false;
                        }
                    }
                    else
                    {
                        error_info = "外检照片过程数据缓存表还未正常初始化";
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    error_info = "更新外检照片完成状态出错：" + ex.Message;
                    return false;
                }
            }
        }
    }
}
