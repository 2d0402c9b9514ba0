/*
 * Reads and edits a photo library SQLite database and turns its rows into AlbumInfo5 and
 * PhotoInfo5 objects, using SQL kept as string constants and fields. Each PhotoDao gets a source
 * database path, a copy path, an OS version and an album category filter. The constructor builds
 * the version-specific photo queries, reads entity numbers from Z_PRIMARYKEY and registers a
 * custom SQLite function. Reads open the source database. Edits, deletes and clears made without a
 * caller-supplied helper open the copy. The OS major version picks the album-photo link table:
 * fixed tables for 5, 6 and 7, and for other versions table names formatted from the loaded entity
 * numbers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using Microsoft.Win32;
using System.IO;
using System.Reflection;
using System.Text;
using WUL.Localization;
using GALTENEX.Common.Data;
using System.Data.SQLite;

namespace GALTENEX.Optimization.IOS
{
    /// <summary>
    /// Each instance holds one source/copy database pair and its settings. The derived SQL, the
    /// entity numbers and the cancel flag are instance fields shared by every call on that
    /// instance. Overloads without a SqliteHelper open and dispose their own connection. Overloads
    /// that take one let a caller run several steps on one connection of its choice.
    /// </summary>
    public class PhotoDao
    {
        #region -- static field --

        /// <summary>
        /// Id of the synthetic "Photo Library" album, which has no ZGENERICALBUM row. GetAlbum and
        /// GetPhotos send it to library-only queries, and ContainAlbum accepts it without a lookup.
        /// ParseAlbum also uses it as the key photo when an album row has none.
        /// </summary>
        private const int PHOTOLIB_ID = -1;

        //LibAlbum的Guid为:00000000-0000-0000-0000-000000000064，第一个LibPhotoGuid为:00000000-0000-0000-0000-000000000065。

        #endregion

        #region -- sql --

        private AlbumCategory albumType; // 要获得的相册类型， 选项可以组合

        // 根据类型获得照片数量
        private const string selectPhotoCountSql = @"select count(*) as count from [ZGENERICASSET] where [ZSAVEDASSETTYPE] = @assettype";

        // 根据类型获得照片长度put
        private const string selectPhotoSizeSql = @"select sum(ZORIGINALFILESIZE) as size from [ZADDITIONALASSETATTRIBUTES] left join [ZGENERICASSET] where [ZGENERICASSET].[ZSAVEDASSETTYPE] = @assettype";

        // 获得照片长度
        private const string selectTotalPhotoSizeSql = @"select sum(ZORIGINALFILESIZE) as size from [ZADDITIONALASSETATTRIBUTES] ";

        // get album fields
        private const string selectAlbumFieldsSql = @"select [Z_PK] as [id] ,[ZKIND] as [kind],[ZCACHEDCOUNT] as [photocount],[ZTITLE] as [title],  [ZKEYASSET] as [keyphoto], [ZUUID] as [uid] ";

        // 获得相册列表
        private const string selectAlbumsSql = @"select [Z_PK] as [id] ,[ZKIND] as [kind],[ZCACHEDCOUNT] as [photocount],[ZTITLE] as [title],  [ZKEYASSET] as [keyphoto], [ZUUID] as [uid] from [ZGENERICALBUM] ";

        // 根据ID获得相册
        private const string selectAlbumByIdSql = @"select [Z_PK] as [id] ,[ZKIND] as [kind],[ZCACHEDCOUNT] as [photocount],[ZTITLE] as [title],  [ZKEYASSET] as [keyphoto], [ZUUID] as [uid] from [ZGENERICALBUM]  where [Z_PK] = @id  order by [ZUUID] ";

        // 资源库照片数量
        private const string selectLibPhotoCountSql = @"select count(*) as count from [ZGENERICASSET] where [ZSAVEDASSETTYPE] = @kind";

        // get photo fields
        private const string selectPhotoFieldsSql = @"select [ZGENERICASSET].[Z_PK] as [id], [ZKIND] as [kind], [ZDIRECTORY] as [dir],[ZFILENAME] as [filename], [ZTHUMBNAILINDEX] as [thumbnailindex], [ZADDITIONALASSETATTRIBUTES].[ZDURATION] as [duration] ,ROUND([ZGENERICASSET].[ZDATECREATED]) as [datecreated],ROUND([ZGENERICASSET].[ZMODIFICATIONDATE]) as [datemodifyed],  [ZSAVEDASSETTYPE] as [savedassetype], [ZUUID] as [uid], [ZCOMPLETE] as [complete], [ZADDITIONALASSETATTRIBUTES].[ZORIGINALFILESIZE] as [size] ";
        /// <summary>
        /// Same columns as selectPhotoFieldsSql, except that duration comes from ZGENERICASSET
        /// instead of the attributes table. The constructor makes the same split for
        /// selectPhotosSql: major versions above 7 read duration from ZGENERICASSET.
        /// </summary>
        private const string selectIOS8PhotoFieldsSql = @"select [ZGENERICASSET].[Z_PK] as [id], [ZKIND] as [kind], [ZGENERICASSET].[ZDURATION] as [duration] ,[ZDIRECTORY] as [dir],[ZFILENAME] as [filename], [ZTHUMBNAILINDEX] as [thumbnailindex], ROUND([ZGENERICASSET].[ZDATECREATED]) as [datecreated],ROUND([ZGENERICASSET].[ZMODIFICATIONDATE]) as [datemodifyed],  [ZSAVEDASSETTYPE] as [savedassetype], [ZUUID] as [uid], [ZCOMPLETE] as [complete], [ZADDITIONALASSETATTRIBUTES].[ZORIGINALFILESIZE] as [size] ";
        /// <summary>
        /// The left join keeps assets that have no ZADDITIONALASSETATTRIBUTES row. For those
        /// assets, size and the attribute-side duration come back NULL.
        /// </summary>
        private const string selectPhotoTableSql = @"from [ZGENERICASSET] left join [ZADDITIONALASSETATTRIBUTES] on [ZGENERICASSET].[Z_PK] = [ZADDITIONALASSETATTRIBUTES].[ZASSET]";

        // 插入照片
        private const string insertPhotoSql =
            @"insert into [ZGENERICASSET] ([Z_PK], [ZSAVEDASSETTYPE], [ZKIND], [ZTHUMBNAILINDEX], [ZMODIFICATIONDATE], [ZDATECREATED], [ZSORTTOKEN], [ZCOMPLETE],  [ZUUID]) values (@id, @savedassetype, @kind, @thumbnailindex, @modifydate, @createdate, @sorttoken, @complete, @uid)";

        // 插入相册
        private const string insertAlbumSql =
            @"insert into [ZGENERICALBUM] ([Z_PK],[ZKIND],[ZCACHEDCOUNT],[ZTITLE],[ZUUID]) values (@id, @kind, @photocount, @title, @uid )";

        // 插入相册 - 照片关系5.x
        private const string insertAlbumPhoto5xSql =
            @"insert into [Z_6ASSETS] ([Z_6ALBUMS],[Z_11ASSETS]) values (@albumid, @photoid)";

        // 插入相册 - 照片关系6.x
        private const string insertAlbumPhoto6xSql =
            @"insert into [Z_8ASSETS] ([Z_8ALBUMS],[Z_14ASSETS]) values (@albumid, @photoid)";

        // 插入相册 - 照片关系7.x
        private const string insertAlbumPhoto7xSql =
            @"insert into [Z_11ASSETS] ([Z_11ALBUMS],[Z_17ASSETS]) values (@albumid, @photoid)";

        // 插入相册 - 照片关系8.x
        private const string insertAlbumPhoto8xSql =
            @"insert into [Z_{0}ASSETS] ([Z_{0}ALBUMS],[Z_{1}ASSETS]) values (@albumid, @photoid)";
        
        // 通过ID删除照片
        private const string deletePhotoSql =
            @"delete from [ZGENERICASSET] where [Z_PK] = @id";

        // 从相册中清除照片 - 5.x
        private const string clearPhotoFromAlbum5xSql =
            @"delete from [Z_6ASSETS] where [Z_6ASSETS].[Z_6ALBUMS] = @id";

        // 从相册中清除照片 - 6.x
        private const string clearPhotoFromAlbum6xSql =
            @"delete from [Z_8ASSETS] where [Z_8ASSETS].[Z_8ALBUMS] = @id";

        // 从相册中清除照片 - 7.x
        private const string clearPhotoFromAlbum7xSql =
            @"delete from [Z_11ASSETS] where [Z_11ASSETS].[Z_11ALBUMS] = @id";

        // 从相册中清除照片 - 8.x
        private const string clearPhotoFromAlbum8xSql =
            @"delete from [Z_{0}ASSETS] where [Z_{0}ASSETS].[Z_{0}ALBUMS] = @id";

        // 从相册中移除照片 - 5.x
        private const string removePhotoFromAlbum5xSql =
            @"delete from [Z_6ASSETS] where [Z_6ASSETS].[Z_11ASSETS] = @photoid and [Z_6ASSETS].[Z_6ALBUMS] = @albumid";

        // 从相册中移除照片 - 6.x
        private const string removePhotoFromAlbum6xSql =
            @"delete from [Z_8ASSETS] where [Z_8ASSETS].[Z_14ASSETS] = @photoid and [Z_8ASSETS].[Z_8ALBUMS] = @albumid";

        // 从相册中移除照片 - 7.x
        private const string removePhotoFromAlbum7xSql =
            @"delete from [Z_11ASSETS] where [Z_11ASSETS].[Z_17ASSETS] = @photoid and [Z_11ASSETS].[Z_11ALBUMS] = @albumid";

        // 从相册中移除照片 - 8.x
        private const string removePhotoFromAlbum8xSql =
            @"delete from [Z_{0}ASSETS] where [Z_{0}ASSETS].[Z_{1}ASSETS] = @photoid and [Z_{0}ASSETS].[Z_{0}ALBUMS] = @albumid";
        
        // 通过ID删除相册
        private const string deleteAlbumSql =
            @"delete from [ZGENERICALBUM] where [ZGENERICALBUM].[Z_PK] = @id";

        // 根据UUID获得相册
        private const string selectAlbumByZUUIDSql = @"select [Z_PK] as [id] ,[ZKIND] as [kind],[ZCACHEDCOUNT] as [photocount],[ZTITLE] as [title],  [ZKEYASSET] as [keyphoto], [ZUUID] as [uid] from [ZGENERICALBUM]  where [ZUUID] = @id  order by [ZUUID] ";

        // get primary key sqls
        private const string selectPrimaryKeyFieldsSql = @"select [Z_PRIMARYKEY].[Z_ENT] as id, [Z_PRIMARYKEY].[Z_NAME] as name, [Z_PRIMARYKEY].[Z_MAX] as max,[Z_PRIMARYKEY].[Z_SUPER] as super  from [Z_PRIMARYKEY] ";
        // 根据主键表名获得主键
        private const string selectPrimaryKeyByNameSql = @"select [Z_PRIMARYKEY].[Z_ENT] as id, [Z_PRIMARYKEY].[Z_NAME] as name, [Z_PRIMARYKEY].[Z_MAX] as max,[Z_PRIMARYKEY].[Z_SUPER] as super  from [Z_PRIMARYKEY] where [Z_PRIMARYKEY].[Z_NAME] = @name";

        // 根据主键表主键更新主键
        private const string updatePrimaryKeyByIdSql = @"update [Z_PRIMARYKEY] set [Z_NAME] = @name,[Z_MAX] = @max, [Z_SUPER] = @super where [Z_PRIMARYKEY].[Z_ENT] = @id";

        // 获得Uid最大的相册 -- MaxPK >> MaxUid
        private const string selectMaxUidKindAlbumSql = @"select [Z_PK] as [id] ,[ZKIND] as [kind],[ZCACHEDCOUNT] as [photocount],[ZTITLE] as [title],  [ZKEYASSET] as [keyphoto], [ZUUID] as [uid] , max([ZUUID]) from [ZGENERICALBUM] where [ZGENERICALBUM].[ZKIND] = @kind";

        // 获得最大PK的原属库相册
        private const string selectMaxAlbumSql = @"select [Z_PK] as [id] ,[ZKIND] as [kind],[ZCACHEDCOUNT] as [photocount],[ZTITLE] as [title],  [ZKEYASSET] as [keyphoto], [ZUUID] as [uid] , max([Z_PK]) from [ZGENERICALBUM]";

        // 更新照片状态
        private const string updatePhotoCompleteSql = @"update  [ZGENERICASSET] set [ZCOMPLETE] = @complete  where [ZGENERICASSET].[Z_PK] = @id";

        // set album title
        private const string updateAlbumTitleSql = @"update  [ZGENERICALBUM] set [ZTITLE] = @title  where [ZGENERICALBUM].[Z_PK] = @id";

        #region -- delete a photo --

        /// <summary>
        /// 删除照片附属数据表
        /// </summary>
        private const string DeletePhoto1 = @"DELETE FROM ZADDITIONALASSETATTRIBUTES WHERE ZASSET = @photoId";

        /// <summary>
        /// 删除照片表记录
        /// </summary>
        private const string DeletePhoto2 = @"DELETE FROM ZGENERICASSET WHERE Z_PK = @photoId";

        /// <summary>
        /// 当照片表主键是唯一非空约数时，更新照片表记录为空
        /// </summary>
        private const string UpdateDeletePhoto =
@"update ZGENERICASSET set ZDATECREATED = null, ZMODIFICATIONDATE = null, ZSORTTOKEN = null, ZDIRECTORY = null, ZFILENAME = null, ZUNIFORMTYPEIDENTIFIER = null, ZUUID = null, ZLOCATIONDATA = null  where Z_PK = @photoId";

        /// <summary>
        /// 查询照片所对应的相册Id(5系)
        /// </summary>
        private const string SelectAlbumByPhotoId5 = @"SELECT Z_6ALBUMS as albumId FROM Z_6ASSETS WHERE Z_11ASSETS = @photoId";

        /// <summary>
        /// 查询照片所对应的相册Id(6系)
        /// </summary>
        private const string SelectAlbumByPhotoId6 = @"SELECT Z_8ALBUMS as albumId FROM Z_8ASSETS WHERE Z_14ASSETS = @photoId";

        /// <summary>
        /// 查询照片所对应的相册Id(7系)
        /// </summary>
        private const string SelectAlbumByPhotoId7 = @"SELECT Z_11ALBUMS as albumId FROM Z_11ASSETS WHERE Z_17ASSETS = @photoId";

        /// <summary>
        /// 查询照片所对应的相册Id(8系)
        /// </summary>
        private const string SelectAlbumByPhotoId8 = @"SELECT Z_{0}ALBUMS as albumId FROM Z_{0}ASSETS WHERE Z_{1}ASSETS = @photoId";

        /// <summary>
        /// 更新照片数量
        /// </summary>
        private const string UpdateAlbumByAlbumId1 = @"UPDATE ZGENERICALBUM SET ZCACHEDCOUNT = ZCACHEDCOUNT-1, ZCACHEDPHOTOSCOUNT = ZCACHEDPHOTOSCOUNT-1 WHERE Z_PK = @albumId";

        /// <summary>
        /// 更新视频数量
        /// </summary>
        private const string UpdateAlbumByAlbumId2 = @"UPDATE ZGENERICALBUM SET ZCACHEDCOUNT = ZCACHEDCOUNT-1, ZCACHEDVIDEOSCOUNT = ZCACHEDVIDEOSCOUNT-1 WHERE Z_PK = @albumId";

        /// <summary>
        /// 从照片-相册表中删除照片
        /// </summary>
        private const string DeleteFromRelationTable5 = @"DELETE FROM Z_6ASSETS WHERE Z_11ASSETS = @photoId";

        /// <summary>
        /// 从照片-相册表中删除照片
        /// </summary>
        private const string DeleteFromRelationTable6 = @"DELETE FROM Z_8ASSETS WHERE Z_14ASSETS = @photoId";

        /// <summary>
        /// 从照片-相册表中删除照片
        /// </summary>
        private const string DeleteFromRelationTable7 = @"DELETE FROM Z_11ASSETS WHERE Z_17ASSETS = @photoId";

        /// <summary>
        /// 从照片-相册表中删除照片
        /// </summary>
        private const string DeleteFromRelationTable8 = @"DELETE FROM Z_{0}ASSETS WHERE Z_{1}ASSETS = @photoId";

        /// <summary>
        /// 查询相册中照片的最大Id，作为封面
        /// </summary>
        private const string SelectCoverId5 = @"SELECT MAX(Z_11ASSETS) as coverId FROM Z_6ASSETS WHERE Z_6ALBUMS = @albumId";

        /// <summary>
        /// 查询相册中照片的最大Id，作为封面
        /// </summary>
        private const string SelectCoverId6 = @"SELECT MAX(Z_14ASSETS) as coverId FROM Z_8ASSETS WHERE Z_8ALBUMS = @albumId";

        /// <summary>
        /// 查询相册中照片的最大Id，作为封面
        /// </summary>
        private const string SelectCoverId7 = @"SELECT MAX(Z_17ASSETS) as coverId FROM Z_11ASSETS WHERE Z_11ALBUMS = @albumId";

        /// <summary>
        /// 查询相册中照片的最大Id，作为封面
        /// </summary>
        private const string SelectCoverId8 = @"SELECT MAX(Z_{0}ASSETS) as coverId FROM Z_{1}ASSETS WHERE Z_{1}ALBUMS = @albumId";

        /// <summary>
        /// 更新封面在相册中的Id
        /// </summary>
        private const string UpdateCover = @"UPDATE ZGENERICALBUM SET ZKEYASSET = @coverId WHERE Z_PK = @albumId";

        /// <summary>
        /// DeletePhoto compares this current key asset with the deleted photo's id to decide
        /// whether the album needs a new cover.
        /// </summary>
        private const string SelectCover = @"SELECT ZKEYASSET as coverId FROM ZGENERICALBUM WHERE Z_PK = @albumId";

        #endregion


        #region -- clear album --

        /// <summary>
        /// 删除照片附属数据表
        /// </summary>
        private const string ClearPhotos1 = @"DELETE FROM ZADDITIONALASSETATTRIBUTES";

        /// <summary>
        /// 删除照片表记录
        /// </summary>
        private const string ClearPhotos2 = @"DELETE FROM ZGENERICASSET";

        /// <summary>
        /// 清空照片-相册5系
        /// </summary>
        private const string ClearPhotoAlbum5 = @"DELETE FROM Z_6ASSETS";

        /// <summary>
        /// 清空照片-相册6系
        /// </summary>
        private const string ClearPhotoAlbum6 = @"DELETE FROM Z_8ASSETS";

        /// <summary>
        /// 清空照片-相册7系
        /// </summary>
        private const string ClearPhotoAlbum7 = @"DELETE FROM Z_11ASSETS";

        /// <summary>
        /// 清空照片-相册8系
        /// </summary>
        private const string ClearPhotoAlbum8 = @"DELETE FROM Z_{0}ASSETS";

        /// <summary>
        /// 更新相册，关联照片类型对象删除，
        /// </summary>
        private const string UpdateAlbum = @"UPDATE ZGENERICALBUM SET ZCACHEDCOUNT = 0, ZCACHEDVIDEOSCOUNT = 0, ZCACHEDPHOTOSCOUNT = 0, ZKEYASSET = 0 ";

        #endregion


        // 连接主键表
        const string selectPrimaryKey =
            @"select Z_ENT as id, Z_NAME as name, Z_MAX as max, Z_SUPER as super from Z_PRIMARYKEY";

        /// <summary>
        /// select uuid from Z_METADATA where Z_VERSION = 1
        /// </summary>
        const string selectdbRebuildUuid =
            @"select Z_UUID from Z_METADATA where Z_VERSION = 1";

        /// <summary>
        /// select Z_PK as id from ZGENERICASSET  where ZFILENAME = @filename and ZDIRECTORY = @directory
        /// </summary>
        const string selectPhotoIdByName =
            @"select Z_PK as id from ZGENERICASSET  where ZFILENAME = @filename and ZDIRECTORY = @directory";

        #endregion

        #region Private Classes

        /// <summary>
        /// Internal use only
        /// </summary>
        class PrimaryKey
        {
            [Obfuscation]
            public int id;
            [Obfuscation]
            public string name;
            [Obfuscation]
            public int super;
            [Obfuscation]
            public int max;
        }

        #endregion

        #region -- field --

        /// <summary>
        /// Write target. It is opened by GetSqliteHelper(false) and directly by the private
        /// ClearPhotos, and DBPath returns it.
        /// </summary>
        private string localPhotoDBCopyPath;
        /// <summary>
        /// Read source, opened by GetSqliteHelper(true). InitPrimaryKeys only runs when this file
        /// exists.
        /// </summary>
        private string localPhotoDBPath;
        /// <summary>
        /// Only Major is read. In the edit and delete methods, 5, 6 and 7 pick the fixed link
        /// tables Z_6ASSETS, Z_8ASSETS and Z_11ASSETS, and every other value uses the table names
        /// formatted from the entity numbers.
        /// </summary>
        private Version osVersion;

        /// <summary>
        /// Base photo query built once in the constructor. Every photo query below is this string
        /// with a join or where clause appended.
        /// </summary>
        private string selectPhotosSql;
        /// <summary>
        /// Rebuilt from selectPhotosSql at the start of each GetPhotos(bool) call, so it only
        /// reflects the most recent call.
        /// </summary>
        private string selectPhotosSqlOrderByTime;

        /// <summary>
        /// Album-content queries for majors 5, 6 and 7. GetPhotos(int) uses the 7.x one for every
        /// major other than 5 and 6.
        /// </summary>
        private string selectAlbumPhotos5xSql;
        private string selectAlbumPhotos6xSql;
        private string selectAlbumPhotos7xSql;

        /// <summary>
        /// Library assets are those saved with ZSAVEDASSETTYPE 256, ordered by ZSORTTOKEN.
        /// </summary>
        private string selectLibPhotosSql;
        private string selectAssetTypedPhotosSql;
        /// <summary>
        /// Every saved type except 0, 3 and 256. This is the set GetPhotos(AssetType.Stream)
        /// returns.
        /// </summary>
        private string selectStreamPhotosSql;

        /// <summary>
        /// Also serves as ContainPhoto's existence test.
        /// </summary>
        private string selectPhotoByIdSql;
        private string selectPhotoByZUUIDSql;

        /// <summary>
        /// With max() as the only aggregate, SQLite returns the other columns from the row that
        /// holds the maximum. This query therefore yields the library asset with the largest ZUUID.
        /// With no library assets it yields a single row whose id is NULL.
        /// </summary>
        private string selectMaxUidLibPhotoSql;

        /// <summary>
        /// Checked before each row in GetPhotos(bool). GetCameraPhotos clears it and SetCancel sets
        /// it.
        /// </summary>
        private bool bCancel;

        /// <summary>
        /// Z_SUPER of the "Album" row in Z_PRIMARYKEY. InitPrimaryKeys treats a nonzero value as
        /// already loaded and skips the reload.
        /// </summary>
        private int albumsuper;   // 相册关联的主键    album.super -> Z_PK
        /// <summary>
        /// Fills {0} in the version-8-style templates, naming the link table and its album column.
        /// Example: with facealbumsuper 27 and assetsuper 33, insertAlbumPhoto8xSql becomes insert
        /// into [Z_27ASSETS] ([Z_27ALBUMS],[Z_33ASSETS]).
        /// </summary>
        private int facealbumsuper; // 人脸相册关联的主键 face album.super
        /// <summary>
        /// Fills {1}, the asset column of the formatted link table. It stays 0 when the "Asset" key
        /// row is missing.
        /// </summary>
        private int assetsuper; // 照片关联的主键      asset.super

        /// <summary>
        /// Per-instance guard. It is set only after RegisterFunction returns, so a failed attempt
        /// is tried again on the next call.
        /// </summary>
        private bool bReg;
        /// <summary>
        /// Called from the constructor and from every GetSqliteHelper, so registration happens
        /// before any helper is created. Any exception is swallowed and the caller continues either
        /// way.
        /// </summary>
        private void InitRegisterSqlFun()
        {
            try 
	        {	        
		        if (!bReg )
                {
                    // RegisterFunction is a static System.Data.SQLite call that makes the function
                    // class available to connections opened afterwards. That is why it has to run
                    // before the helper's connection is made.
                    System.Data.SQLite.SQLiteFunction.RegisterFunction(typeof(NSCoreDataTriggerUpdateAffectedObjectValue));
                    bReg = true;
                }
	        }
	        catch (Exception)
	        {
	        }
        }

        #endregion

        /// <summary>
        /// The assignments must come first: the SQL built next reads osVersion, and InitPrimaryKeys
        /// reads localPhotoDBPath. osVersion has to be non-null because Major is read at once.
        /// </summary>
        public PhotoDao(string photoDBPath, string photoDBCopyPath, Version osVersion, AlbumCategory albumType)
        {
            this.localPhotoDBPath = photoDBPath;
            this.localPhotoDBCopyPath = photoDBCopyPath;
            this.osVersion = osVersion;
            this.albumType = albumType;

            // init sql pars
            if (osVersion.Major > 7)
            {
                // For majors above 7, duration is taken from ZGENERICASSET.ZDURATION. Columns,
                // aliases and join are otherwise the same as in the other branch.
                this.selectPhotosSql = @"select [ZGENERICASSET].[Z_PK] as [id], [ZKIND] as [kind], [ZGENERICASSET].[ZDURATION] as [duration] ,[ZDIRECTORY] as [dir],[ZFILENAME] as [filename], [ZTHUMBNAILINDEX] as [thumbnailindex], ROUND([ZGENERICASSET].[ZDATECREATED]) as [datecreated],ROUND([ZGENERICASSET].[ZMODIFICATIONDATE]) as [datemodifyed],  [ZSAVEDASSETTYPE] as [savedassetype], [ZUUID] as [uid], [ZCOMPLETE] as [complete], [ZADDITIONALASSETATTRIBUTES].[ZORIGINALFILESIZE] as [size]  from [ZGENERICASSET] left join [ZADDITIONALASSETATTRIBUTES] on [ZGENERICASSET].[Z_PK] = [ZADDITIONALASSETATTRIBUTES].[ZASSET]";
            }
            else
            {
                this.selectPhotosSql = @"select [ZGENERICASSET].[Z_PK] as [id], [ZKIND] as [kind], [ZDIRECTORY] as [dir],[ZFILENAME] as [filename], [ZTHUMBNAILINDEX] as [thumbnailindex], [ZADDITIONALASSETATTRIBUTES].[ZDURATION] as [duration] ,ROUND([ZGENERICASSET].[ZDATECREATED]) as [datecreated],ROUND([ZGENERICASSET].[ZMODIFICATIONDATE]) as [datemodifyed],  [ZSAVEDASSETTYPE] as [savedassetype], [ZUUID] as [uid], [ZCOMPLETE] as [complete], [ZADDITIONALASSETATTRIBUTES].[ZORIGINALFILESIZE] as [size] from [ZGENERICASSET] left join [ZADDITIONALASSETATTRIBUTES] on [ZGENERICASSET].[Z_PK] = [ZADDITIONALASSETATTRIBUTES].[ZASSET]";
            }

            // assetypes are 0 (streams?), 1 (webshare?), 2 (drop in?), 3 (camera roll?), 4 (old streams?), 5 (AirDrop?), 6 (syncd camera roll?), 256 (library)

            this.selectAlbumPhotos5xSql = this.selectPhotosSql + @" left join [Z_6ASSETS] on [Z_6ASSETS].[Z_11ASSETS] = [ZGENERICASSET].[Z_PK] where [Z_6ASSETS].[Z_6ALBUMS] = @id order by [ZGENERICASSET].[ZSORTTOKEN] ASC ";
            // Each suffix joins that version's link table on its asset column and filters on its
            // album column, so the rows are the photos of album @id ordered by ZSORTTOKEN.
            this.selectAlbumPhotos6xSql = this.selectPhotosSql + @" left join [Z_8ASSETS] on [Z_8ASSETS].[Z_14ASSETS] = [ZGENERICASSET].[Z_PK] where [Z_8ASSETS].[Z_8ALBUMS] = @id order by [ZGENERICASSET].[ZSORTTOKEN] ASC ";
            this.selectAlbumPhotos7xSql = this.selectPhotosSql + @" left join [Z_11ASSETS] on [Z_11ASSETS].[Z_17ASSETS] = [ZGENERICASSET].[Z_PK] where [Z_11ASSETS].[Z_11ALBUMS] = @id order by [ZGENERICASSET].[ZSORTTOKEN] ASC ";

            // Used for PHOTOLIB_ID by GetPhotos(int).
            this.selectLibPhotosSql = this.selectPhotosSql + @" where [ZSAVEDASSETTYPE] = 256 order by [ZGENERICASSET].[ZSORTTOKEN] ASC";
            this.selectAssetTypedPhotosSql = this.selectPhotosSql + @" where [ZSAVEDASSETTYPE] = @saveassettype order by [ZUUID] ";
            this.selectStreamPhotosSql = this.selectPhotosSql + @" where [ZSAVEDASSETTYPE] NOT IN  (0, 3, 256) order by [ZUUID] ";

            this.selectPhotoByIdSql = this.selectPhotosSql + @"where [ZGENERICASSET].[Z_PK] = @id";
            // Matches ZUUID against the bound value, which GetPhoto(byte[]) passes as a blob.
            this.selectPhotoByZUUIDSql = this.selectPhotosSql + @"where [ZUUID] = @id";

            // 获得Uid最大的照片
            this.selectMaxUidLibPhotoSql =
                (@"select [ZGENERICASSET].[Z_PK] as [id], [ZKIND] as [kind], [ZDIRECTORY] as [dir],[ZFILENAME] as [filename], [ZTHUMBNAILINDEX] as [thumbnailindex], [ZADDITIONALASSETATTRIBUTES].[ZDURATION] as [duration] ,ROUND([ZGENERICASSET].[ZDATECREATED]) as [datecreated],ROUND([ZGENERICASSET].[ZMODIFICATIONDATE]) as [datemodifyed],  [ZSAVEDASSETTYPE] as [savedassetype], [ZUUID] as [uid], [ZCOMPLETE] as [complete], [ZADDITIONALASSETATTRIBUTES].[ZORIGINALFILESIZE] as [size] , max([ZUUID]) ") +
                (@" from [ZGENERICASSET] left join [ZADDITIONALASSETATTRIBUTES] on [ZGENERICASSET].[Z_PK] = [ZADDITIONALASSETATTRIBUTES].[ZASSET] where [ZGENERICASSET].[ZSAVEDASSETTYPE] = 256");

            // Entity numbers must be loaded before any formatted link-table statement is built. If
            // loading fails, the three supers stay 0.
            this.InitPrimaryKeys();

            // 注册相关Sql函数
            this.InitRegisterSqlFun();
        }

        #region -- init --

        /// <summary>
        /// 判断是否相册关联主键
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private bool IsAlbumKey(PrimaryKey key)
        {
            // Names are compared ignoring case under the current culture, so "album" also matches.
            return String.Equals(key.name, "Album", StringComparison.CurrentCultureIgnoreCase);
        }

        private bool IsFaceAlbumKey(PrimaryKey key)
        {
            return String.Equals(key.name, "FaceAlbum", StringComparison.CurrentCultureIgnoreCase);
        }

        private bool IsLegacyFaceAlbumKey(PrimaryKey key)
        {
            return String.Equals(key.name, "LegacyFaceAlbum", StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// 判断是否照片关联主键
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private bool IsAssetKey(PrimaryKey key)
        {
            return String.Equals(key.name, "Asset", StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Maps each Z_PRIMARYKEY row onto a PrimaryKey through the aliased columns id, name, max
        /// and super.
        /// </summary>
        private List<PrimaryKey> GetPrimaryKeys(SqliteHelper connection)
        {
            return connection.ExecuteDataList<PrimaryKey>(PhotoDao.selectPrimaryKey);
        }

        /// <summary>
        /// Loads at most once per instance. It is skipped when albumsuper is already nonzero or the
        /// source file is missing, and any error leaves the values at 0.
        /// </summary>
        private void InitPrimaryKeys()
        {
            try
            {
                // 获取主键（相册）
                if (System.IO.File.Exists(this.localPhotoDBPath) && this.albumsuper == 0)
                {
                    using (SqliteHelper conn = GetSqliteHelper(true))
                    {
                        // The list is read once and searched several times. When several rows
                        // share a name, Find returns the first.
                        List<PrimaryKey> keys = GetPrimaryKeys(conn);
                        // 相册
                        PrimaryKey key = keys.Find(new Predicate<PrimaryKey>(IsAlbumKey));
                        if (key != null)
                            this.albumsuper = key.super;

                        // 人脸相册
                        key = keys.Find(new Predicate<PrimaryKey>(IsFaceAlbumKey));
                        if (key != null)
                        {
                            // "FaceAlbum" takes priority. "LegacyFaceAlbum" is only looked for
                            // when no "FaceAlbum" row exists.
                            this.facealbumsuper = key.super;
                        }
                        else
                        {
                            // 人脸相册
                            key = keys.Find(new Predicate<PrimaryKey>(IsLegacyFaceAlbumKey));
                            if (key != null)
                                this.facealbumsuper = key.super;
                        }

                        // 照片
                        key = keys.Find(new Predicate<PrimaryKey>(IsAssetKey));
                        if (key != null)
                            this.assetsuper = key.super;
                    }
                }
            }
            catch
            {
            }
        }

        #endregion

        #region -- function --

        /// <summary>
        /// true opens the source database and false opens the copy. The caller owns the returned
        /// helper and disposes it.
        /// </summary>
        public SqliteHelper GetSqliteHelper(bool isUseSrcDB)
        {
            // 注册冲突处理函数
            InitRegisterSqlFun();

            if (isUseSrcDB)
            {
                return new SqliteHelper(this.localPhotoDBPath, SQLiteDateFormats.Ticks, DateTimeKind.Unspecified );
            }
            else
            {
                return new SqliteHelper(this.localPhotoDBCopyPath, SQLiteDateFormats.Ticks, DateTimeKind.Unspecified );
            }
        }

        /// <summary>
        /// Counts on the source database and closes the connection before the using block disposes
        /// it.
        /// </summary>
        public bool GetPhotoCount(out int count)
        {
            using (SqliteHelper conn = GetSqliteHelper(true))
            {
                bool result = GetPhotoCount(out count, conn);
                conn.Close();
                return result;
            }
        }

        #region -- sql function --

        /// <summary>
        /// 根据当前类型获得照片数量
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        public bool GetPhotoCount(out int count, SqliteHelper sqliteHelper)
        {
            count = 0;
            int assetType = (int)AssetType.Library;
            // The switch compares the whole albumType value, so only exactly Camera counts camera
            // assets. A combined value such as Camera|Library falls back to the library type.
            switch (albumType)
            {
                case AlbumCategory.Camera:
                    assetType = (int)AssetType.Camera;
                    break;
                case AlbumCategory.Library:
                    assetType = (int)AssetType.Library;
                    break;
            }
            DataTable dt = sqliteHelper.ExecuteDataTable(selectPhotoCountSql,
                new SQLiteParameter("@assettype", assetType));
            if (dt.Rows.Count > 0)
            {
                count = Convert.ToInt32(dt.Rows[0]["count"]);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Any exception from opening or querying is traced and reported as false with size 0.
        /// </summary>
        public bool GetPhotoSize(out long size)
        {
            try
            {
                using (SqliteHelper conn = GetSqliteHelper(true))
                {
                    bool result = GetPhotoSize(out size, conn);
                    conn.Close();
                    return result;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Photo size Error: " + e.Message);
                size = 0;
                return false;
            }
        }

        /// <summary>
        /// Sums ZORIGINALFILESIZE over the whole attributes table, whatever albumType is. An empty
        /// table gives NULL, reported as 0, and both paths return true.
        /// </summary>
        public bool GetPhotoSize(out long size, SqliteHelper sqliteHelper)
        {
            size = 0;
            DataTable dt = sqliteHelper.ExecuteDataTable(selectTotalPhotoSizeSql);
            if (dt.Rows.Count > 0)
            {
                if (dt.Rows[0]["size"] is DBNull)
                {
                    size = 0;
                }
                else
                {
                    size = Convert.ToInt64(dt.Rows[0]["size"]);
                }
                return true;
            }
            return true;
        }

        #region -- albums --

        /// <summary>
        /// 获得相册列表
        /// </summary>
        /// <returns></returns>
        public IAlbumInfo[] GetAlbums()
        {
            using (SqliteHelper conn = GetSqliteHelper(true))
            {
                return GetAlbums(conn);
            }
        }

        /// <summary>
        /// Rows are parsed and kept when their category fits the instance filter, then three
        /// special albums go in front. Example with a filter covering Camera and Library: Camera
        /// Roll, then Photo Library, then the library albums in query order. A Photo Stream album,
        /// when set, sits right after Photo Library.
        /// </summary>
        public AlbumInfo5[] GetAlbums(SqliteHelper sqliteHelper)
        {
            #region 初始化参数

            // 获得Albums
            DataTable albumTible = sqliteHelper.ExecuteDataTable(selectAlbumsSql);
            List<AlbumInfo5> albums = new List<AlbumInfo5>();
            AlbumInfo5 cameraRoll = null, photoStream = null;

            #endregion

            #region -- Parse Data --

            // 获得相册
            foreach (DataRow row in albumTible.Rows)
            {
                AlbumInfo5 album = ParseAlbum(row);
                // The mask test keeps an album only when all its category bits are in the filter.
                // A None category (0) passes the test but matches no case below, so it is dropped.
                if (album != null && ((album.Category & this.albumType) == album.Category))
                {
                    switch (album.Category)
                    {
                        case AlbumCategory.Camera: // cameraroll
                            // For Camera and Stream only the Real-kind entry is kept. When several
                            // qualify, the last one read wins, and its title is replaced by text
                            // from ML.GetText.
                            if (album.Kind != AlbumKind.Real) // 排除重复
                                continue;
                            album.Title = ML.GetText("INF_PhotoCamera", "Camera Roll");
                            cameraRoll = album;
                            break;
                        case AlbumCategory.Stream: // photostream
                            if (album.Kind != AlbumKind.Real) // 排除重复
                                continue;
                            album.Title = ML.GetText("INF_PhotoStream", "Photo Stream");
                            photoStream = album;
                            break;
                        case AlbumCategory.Library:
                            albums.Add(album);
                            break;
                    }

                }
            }

            // 插入照片流
            if (photoStream != null)
            {
                // Insert at 0 is done in reverse of the final order: stream first, then library,
                // then camera roll, so the camera roll ends up first.
                albums.Insert(0, photoStream);
            }
            // 插入图库
            if ((this.albumType & AlbumCategory.Library) == AlbumCategory.Library)
            {
                // Added whenever the filter includes Library, even when the library holds no
                // assets (count 0).
                AlbumInfo5 libAlbum = this.GetLibAlbum(sqliteHelper);
                albums.Insert(0, libAlbum);
            }

            // 插入Camera Roll
            if (cameraRoll != null)
            {
                albums.Insert(0, cameraRoll);
            }

            #endregion

            return albums.ToArray();
        }

        /// <summary>
        /// Builds the synthetic library album. Id and key photo are PHOTOLIB_ID, the count is the
        /// number of assets saved as AssetType.Library, and the uid is the fixed LIBALBUM_GUID
        /// bytes.
        /// </summary>
        private AlbumInfo5 GetLibAlbum(SqliteHelper sqliteHelper)
        {
            // 查照片数目
            string title = ML.GetText("INF_PhotoLibrary", "Photo Library");
            DataTable countTable = sqliteHelper.ExecuteDataTable(selectLibPhotoCountSql, 
                new SQLiteParameter("kind", (int)AssetType.Library));
            int count = 0;
            if (countTable.Rows.Count > 0)
            {
                count = Convert.ToInt32(countTable.Rows[0]["count"]);
            }
            return new AlbumInfo5(PHOTOLIB_ID, AlbumCategory.Library, AlbumKind.Real,
                title, count, PHOTOLIB_ID, this.LIBALBUM_GUID.ToByteArray());
        }

        /// <summary>
        /// Fixed uid reported for the synthetic library album. New rows take their uid from
        /// CreateLibNewGuid.
        /// </summary>
        private readonly Guid LIBALBUM_GUID = new Guid("{00000000-0000-0000-0000-000000000064}");

        public AlbumInfo5 GetAlbum(int id)
        {
            using (SqliteHelper conn = GetSqliteHelper(true))
            {
                return GetAlbum(id, conn);
            }
        }

        /// <summary>
        /// An id of -1 never reaches the database. Other ids return the first ZGENERICALBUM row
        /// with that Z_PK, or null when there is none or ParseAlbum rejects it.
        /// </summary>
        public AlbumInfo5 GetAlbum(int id, SqliteHelper sqliteHelper)
        {
            // lib album
            if (id == PHOTOLIB_ID)
                return GetLibAlbum(sqliteHelper);

            DataTable dt = sqliteHelper.ExecuteDataTable(
                selectAlbumByIdSql,
                new SQLiteParameter("@id", id)
            );

            // Parse Data
            if (dt.Rows.Count > 0)
            {
                DataRow row = dt.Rows[0];

                return ParseAlbum(row);
            }

            return null;
        }

        public AlbumInfo5 GetAlbum(byte[] id)
        {
            using (SqliteHelper conn = GetSqliteHelper(true))
            {
                return GetAlbum(id, conn);
            }
        }

        /// <summary>
        /// Looks the album up by its ZUUID value compared with the given bytes. It returns null on
        /// no match and, unlike the int overload, has no special case for the library album.
        /// </summary>
        public AlbumInfo5 GetAlbum(byte[] id, SqliteHelper sqliteHelper)
        {
            DataTable dt = sqliteHelper.ExecuteDataTable(
                selectAlbumByZUUIDSql,
                new SQLiteParameter("@id", id)
            );

            // Parse Data
            if (dt.Rows.Count > 0)
            {
                DataRow row = dt.Rows[0];

                return ParseAlbum(row);
            }

            return null;
        }

        public bool EditAlbum(int albumId, string title)
        {
            using (SqliteHelper conn = GetSqliteHelper(false))
            {
                return EditAlbum(albumId, title, conn);
            }
        }

        /// <summary>
        /// Renames the album in one ExecuteTransaction call after an existence check; -1 passes
        /// that check. Any exception is reported as false.
        /// </summary>
        public bool EditAlbum(int albumId, string title, SqliteHelper sqliteHelper)
        {
            if (!ContainAlbum(sqliteHelper, albumId))
                return false;

            // Transact: Update Album
            string[] cmdText = new string[] { updateAlbumTitleSql };
            // Statements and parameter sets are built index for index. Here there is one statement
            // with its two parameters.
            SQLiteParameter[][] pars = new SQLiteParameter[][]{
                new SQLiteParameter[]{
                    new SQLiteParameter("@id", albumId),
                    new SQLiteParameter("@title", title)
                }
            };

            try
            {
                return sqliteHelper.ExecuteTransaction(cmdText, pars);
            }
            catch
            {
                return false;
            }
        }

        public bool DeleteAlbum(int albumId, SqliteHelper sqliteHelper)
        {
            // test
            if (!ContainAlbum(sqliteHelper, albumId))
                return false;

            // different version
            string[] delSql;
            // Example: Major 6 picks clearPhotoFromAlbum6xSql, which deletes from Z_8ASSETS where
            // Z_8ALBUMS equals the album id.
            if (osVersion.Major == 5)
            {
                delSql = new string[] { clearPhotoFromAlbum5xSql, deleteAlbumSql };
            }
            else if (osVersion.Major == 6)
            {
                delSql = new string[] { clearPhotoFromAlbum6xSql, deleteAlbumSql };
            }
            else if (osVersion.Major == 7)
            {
                delSql = new string[] { clearPhotoFromAlbum7xSql, deleteAlbumSql };
            }
            else
            {
                // 8.x 相册照片表名与主键
                // Z_{0}ASSETS Z_{0}ALBUMS Z_{1}ASSETS rows = @id
                string clearPhotoFromAlbum = string.Format(clearPhotoFromAlbum8xSql, facealbumsuper, assetsuper);

                // Only {0} appears in clearPhotoFromAlbum8xSql, so both the table and the column
                // come from facealbumsuper. The assetsuper argument has no placeholder.
                delSql = new string[] { clearPhotoFromAlbum, deleteAlbumSql };
            }

            // set parameters
            SQLiteParameter[][] sqlPar = new SQLiteParameter[][] {
				new SQLiteParameter[]{ 
					new SQLiteParameter("@id", albumId)
			    },
				new SQLiteParameter[]{ 
					new SQLiteParameter("@id", albumId)
			    }
            };

            try
            {
                // Any exception from the transaction is reported as false.
                return sqliteHelper.ExecuteTransaction(delSql, sqlPar);
            }
            catch
            {
                return false;
            }

        }

        public bool DeleteAlbum(int albumId)
        {
            using (SqliteHelper conn = GetSqliteHelper(false))
            {
                return DeleteAlbum(albumId, conn);
            }
        }

        /// <summary>
        /// The new id is Z_MAX of the GenericAlbum key row plus one, or 1 when that row is missing.
        /// Example: Z_MAX 41 gives id 42, and after the insert Z_MAX is written back as 42, so the
        /// next album gets 43.
        /// </summary>
        public bool AddAlbum(string title, out AlbumInfo5 album, SqliteHelper sqliteHelper)
        {
            int index = 0;  // 主键值
            

            // UID
            Guid uid;
            CreateLibNewGuid(sqliteHelper, out uid);

            // Get Max Index
            PrimaryKey pkey = this.GetPrimaryKeyByName("GenericAlbum", sqliteHelper);
            if (pkey != null)
            {
                index = pkey.max + 1;
            }
            // A 0 here only comes from a missing key row or a Z_MAX of -1, so ids start at 1.
            if (index == 0)
            {
                index = 1;
            }

            const int LibAlbumKind = (int)AlbumInfo5.AlbumKindTypes.kLibAlbumKindType;

            // Built as a Library category album with Virtual kind and a count of 0. The kind field
            // is then set to the library kind value so the object matches the inserted ZKIND.
            album = new AlbumInfo5(index, AlbumCategory.Library, AlbumKind.Virtual,
                title, 0, PHOTOLIB_ID, uid.ToByteArray());
            album.kind = LibAlbumKind;

            string[] cmdText = { insertAlbumSql };
            SQLiteParameter[][] pars = new SQLiteParameter[][]{
                new SQLiteParameter[] { 
					// 添加参数
                    new SQLiteParameter("@id", index),
                    new SQLiteParameter("@kind", LibAlbumKind),
                    new SQLiteParameter(DbType.Int32){ParameterName="@photocount", Value=0},
                    new SQLiteParameter("@title", title),
                    new SQLiteParameter("@uid", uid.ToByteArray())
				}
            };
            try
            {
                bool success = sqliteHelper.ExecuteTransaction(cmdText, pars);

                // 更新主键
                if (pkey != null)
                {
                    // Runs whatever ExecuteTransaction returned. Only an exception skips it, and
                    // the method then returns false.
                    pkey.max += 1;
                    this.UpdatePrimaryKey(pkey, sqliteHelper);
                }

                return success;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Links a photo into an album after checking that both exist on the given helper's
        /// database. An album id of -1 passes that check.
        /// </summary>
        public bool AddPhotoToAlbum(int photoId, int albumId, SqliteHelper sqliteHelper)
        {
            // 检测本体数据库的数据是否存在
            if (!ContainAlbum(sqliteHelper, albumId) || !ContainPhoto(sqliteHelper, photoId))
                return false;

            string[] cmdText = null;
            if (osVersion.Major == 5)
            {
                cmdText = new string[] { insertAlbumPhoto5xSql};
            }
            else if (osVersion.Major == 6)
            {
                cmdText = new string[] { insertAlbumPhoto6xSql };
            }
            else if (osVersion.Major == 7)
            {
                cmdText = new string[] { insertAlbumPhoto7xSql };
            }
            else
            {
                // Version-8-style link: the table and album column come from facealbumsuper, the
                // asset column from assetsuper.
                cmdText = new string[] { string.Format(insertAlbumPhoto8xSql, facealbumsuper, assetsuper) };
            }

            SQLiteParameter[][] pars = new SQLiteParameter[][]{
                new SQLiteParameter[] { 
					new SQLiteParameter("@albumid", albumId), 
                    new SQLiteParameter("@photoid", photoId)
				}
            };

            try
            {
                return sqliteHelper.ExecuteTransaction(cmdText, pars);
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// Deletes only the link row matching both ids. Album counters and the key asset are left
        /// as they are, unlike in DeletePhoto.
        /// </summary>
        public bool RemovePhotoFromAlbum(int photoId, int albumId, SqliteHelper sqliteHelper)
        {
            // 检测本体数据库的数据是否存在
            if (!ContainAlbum(sqliteHelper, albumId) || !ContainPhoto(sqliteHelper, photoId))
                return false;

            string[] delSql;
            if (osVersion.Major == 5)
            {
                delSql = new string[] { removePhotoFromAlbum5xSql };
            }
            else if (osVersion.Major == 6)
            {
                delSql = new string[] { removePhotoFromAlbum6xSql };
            }
            else if (osVersion.Major == 7)
            {
                delSql = new string[] { removePhotoFromAlbum7xSql };
            }
            else
            {
                // 删除转换的数目
                string removePhotoFromAlbum = string.Format(removePhotoFromAlbum8xSql, facealbumsuper, assetsuper);
                // Table and album column come from facealbumsuper, asset column from assetsuper,
                // as in AddPhotoToAlbum.
                delSql = new string[] { removePhotoFromAlbum };
            }

            SQLiteParameter[][] pars = new SQLiteParameter[][]{
                new SQLiteParameter[] { 
					new SQLiteParameter("@albumid", albumId), 
                    new SQLiteParameter("@photoid", photoId)
				}
            };

            try
            {
                return sqliteHelper.ExecuteTransaction(delSql, pars);
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region -- photos --

        /// <summary>
        /// 生成随机照片ID
        /// </summary>
        /// <param name="photoId"></param>
        /// <returns></returns>
        public bool CreateNewId(out int photoId)
        {
            // The id comes from IOSUtils.GenerateRandomIntId, and the method always returns true.
            photoId = IOSUtils.GenerateRandomIntId();

            return true;
        }

        /// <summary>
        /// Inserts a bare ZGENERICASSET row as a library asset with kind, thumbnail index and
        /// complete set to 0, and writes no attributes row. ZDIRECTORY and ZFILENAME are not set,
        /// so ParsePhoto rejects this row until they are filled.
        /// </summary>
        public bool AddPhoto(int id, out PhotoInfo5 photo, SqliteHelper sqliteHelper)
        {
            // UID
            Guid uid;
            CreateLibNewGuid(sqliteHelper, out uid);


            // int id 主键

            // uid 唯一标识符

            // create time
            string[] cmdText = new string[] { insertPhotoSql };
            // One converted timestamp goes to the modification date, creation date and sort token,
            // so library queries ordered by ZSORTTOKEN place the new photo by insertion time.
            long createTime = IOSUtils.DateTimeTo2001(DateTime.Now);
            SQLiteParameter[][] pars = new SQLiteParameter[][]{
                new SQLiteParameter[] { 
					// 添加参数
                    new SQLiteParameter("@id", id),
                    new SQLiteParameter("@savedassetype", (int)AssetType.Library),
                    new SQLiteParameter(DbType.Int32){ParameterName="@thumbnailindex", Value=0},
                    new SQLiteParameter(DbType.Int32){ParameterName="@kind", Value=0},
                    new SQLiteParameter(DbType.Int32){ParameterName="@complete", Value=0},
                    new SQLiteParameter("@modifydate", createTime),
                    new SQLiteParameter("@createdate", createTime),
                    new SQLiteParameter("@sorttoken", createTime),
                    new SQLiteParameter("@uid", uid.ToByteArray())
				}
            };

            // The out photo is built before the insert runs, so the caller receives it even when
            // the insert fails. Its title and path are empty.
            photo = new PhotoInfo5(id, string.Empty, string.Empty, uid.ToByteArray(),
                MediaCategoryType.Lib, DateTime.Now, PhotoType.Photo, 0, 0d, DateTime.Now);
            try
            {
                return sqliteHelper.ExecuteTransaction(cmdText, pars);
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// The photo is read from the source database to learn its type; every change then goes to
        /// the copy. The order is: attributes, asset row, link rows, then each former album's
        /// counters and cover. Returns true once the asset row is deleted or blanked, even if the
        /// album step fails.
        /// </summary>
        public bool DeletePhoto(int id)
        {
            // A photo that ParsePhoto rejects, such as one with no path, makes this return false
            // before anything is deleted.
            PhotoInfo5 photo = GetPhoto(id);
            if (photo == null)
                return false;

            // 删除照片记录
            try
            {
                // All statements below run on this one copy connection, which is closed before
                // true is returned.
                using (SqliteHelper con = GetSqliteHelper(false))
                {
                    SQLiteParameter[] pars = new SQLiteParameter[] { new SQLiteParameter("@photoId", id) };
                    // 删除照片数据
                    SqliteMethods.ExcuteSql(con, DeletePhoto1, pars, true);

                    // 删除照片主表记录 -- 主键不唯一最佳
                    try
                    {
                        // If this delete throws, the row is kept instead, with its dates, sort
                        // token, path, type identifier, uid and location set to NULL. Z_PK stays.
                        SqliteMethods.ExcuteSql(con, DeletePhoto2, pars, true);
                    }
                    catch (Exception ex)
                    {
                        // 主键不为空时，更新变成“null"
                        Loger.WriteLine("DeletePhoto2 failed: " + ex.Message, LogerLevel.Error);
                        Loger.WriteLine("Start Update delete photo", LogerLevel.Error);
                        SqliteMethods.ExcuteSql(con, UpdateDeletePhoto, pars, true);
                    }

                    // 判断照片是否存在相册中
                    try
                    {
                        string selectAlbumByPhotoIdSql = string.Empty;
                        string deleteFromRelationTableSql = string.Empty;
                        string selectCoverIdSql = string.Empty;

                        // Picks the album lookup, the link delete and the cover query for the
                        // version. Major 5, 6 and 7 use fixed tables, and every other value uses
                        // the formatted templates.
                        switch (osVersion.Major)
                        {
                            case 5:
                                selectAlbumByPhotoIdSql = SelectAlbumByPhotoId5;
                                deleteFromRelationTableSql = DeleteFromRelationTable5;
                                selectCoverIdSql = SelectCoverId5;
                                break;
                            case 6:
                                selectAlbumByPhotoIdSql = SelectAlbumByPhotoId6;
                                deleteFromRelationTableSql = DeleteFromRelationTable6;
                                selectCoverIdSql = SelectCoverId6;
                                break;
                            case 7:
                                selectAlbumByPhotoIdSql = SelectAlbumByPhotoId7;
                                deleteFromRelationTableSql = DeleteFromRelationTable7;
                                selectCoverIdSql = SelectCoverId7;
                                break;
                            default:
                                selectAlbumByPhotoIdSql = string.Format(SelectAlbumByPhotoId8, facealbumsuper, assetsuper);
                                deleteFromRelationTableSql = string.Format(DeleteFromRelationTable8, facealbumsuper, assetsuper);
                                // In this template {0} is the asset column and {1} the link table,
                                // so the two arguments come in the opposite order from the other
                                // templates.
                                selectCoverIdSql = string.Format(SelectCoverId8, assetsuper, facealbumsuper);
                                break;
                        }

                        // Album ids are read before the link rows are deleted, because those rows
                        // are the only record of which albums held the photo.
                        List<int> albumIdList = new List<int>();

                        // 查询照片所对应的相册Id
                        DataTable albumTable = con.ExecuteDataTable(selectAlbumByPhotoIdSql, pars);

                        if (albumTable != null && albumTable.Rows.Count > 0)
                        {
                            foreach (DataRow dr in albumTable.Rows)
                            {
                                albumIdList.Add(Convert.ToInt32(dr["albumId"]));
                            }
                        }
                        
                        // 从照片-相册表中删除照片
                        SqliteMethods.ExcuteSql(con, deleteFromRelationTableSql, pars, true);

                        // 有照片属于某个相册
                        foreach (int albumId in albumIdList)
                        {
                            // Example: photo 7 linked to albums 3 and 5. Both albums get
                            // ZCACHEDCOUNT lowered by one, plus their photo or video count
                            // depending on photo.Type.
                            SQLiteParameter[] albumPars = new SQLiteParameter[] { new SQLiteParameter("@albumId", albumId) };

                            // 更新Album图片 -- photo = 1, video = 0
                            if (photo.Type == PhotoType.Photo)
                            {
                                SqliteMethods.ExcuteSql(con, UpdateAlbumByAlbumId1, albumPars, true);
                            }
                            else
                            {
                                SqliteMethods.ExcuteSql(con, UpdateAlbumByAlbumId2, albumPars, true);
                            }

                            // update cover
                            if (SqliteMethods.GetIntValue(
                                    con,
                                    SelectCover,
                                    albumPars,
                                    "coverId",
                                    false) == id)
                            {
                                // The photo's link rows are already gone, so the largest remaining
                                // asset id in the album becomes the new cover. Example: album 3
                                // keyed on 7, with members 2 and 9 left, gets cover 9.
                                int coverId = SqliteMethods.GetIntValue(
                                    con,
                                    selectCoverIdSql,
                                    albumPars,
                                    "coverId",
                                    true);

                                // UPDATE ZGENERICALBUM SET ZKEYASSET = @coverId WHERE Z_PK = @albumId
                                SQLiteParameter[] coverPars = new SQLiteParameter[] {
                                    new SQLiteParameter("@albumId", albumId),
                                    new SQLiteParameter("@coverId", coverId)
                                };

                                SqliteMethods.ExcuteSql(
                                    con,
                                    UpdateCover,
                                    coverPars,
                                    false);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }

                    con.Close();

                    // Also reached when the album block threw, since its catch swallows the error.
                    return true;
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine(ex, true, "DeletePhoto");
                return false;
            }
          
        }

        /// <summary>
        /// Empties every photo table on the copy database: attributes, assets and the version's
        /// link table. It then sets every album's counters and key asset to 0. The statements run
        /// twice, first through a raw SQLiteConnection and then through a SqliteHelper, and only an
        /// exception in the second pass returns false.
        /// </summary>
        public bool ClearPhotos()
        {
            string clearPhotoAlbumSql = string.Empty;
            switch (osVersion.Major)
            {
                case 5:
                    clearPhotoAlbumSql = ClearPhotoAlbum5;
                    break;
                case 6:
                    clearPhotoAlbumSql = ClearPhotoAlbum6;
                    break;
                case 7:
                    clearPhotoAlbumSql = ClearPhotoAlbum7;
                    break;
                default:
                    // Only {0} is used, so the link table name comes from facealbumsuper.
                    clearPhotoAlbumSql = string.Format(ClearPhotoAlbum8, facealbumsuper);
                    break;
            }

            try
            {
                string[] delSqls = new string[] { ClearPhotos1, ClearPhotos2, clearPhotoAlbumSql, UpdateAlbum };

                // Its result is ignored. It catches and logs its own errors, so the second pass
                // below always runs.
                ClearPhotos(delSqls);

                using (SqliteHelper conn = GetSqliteHelper(false))
                {
                    // Each statement runs in array order on the copy database, through
                    // ExecuteQuery.
                    foreach (string sql in delSqls)
                    {
                        conn.ExecuteQuery(sql);
                    }
                    conn.Close();
                }

                Loger.WriteLine("End ClearPhotos one", LogerLevel.Error);

                return true;
            }
            catch (Exception ex)
            {
                Loger.WriteLine(ex, true, "ClearPhotos");
                return false;
            }

        }

        /// <summary>
        /// Opens the copy path with SQLiteHelper.OpenSQLite and runs each statement in order. The
        /// connection is always passed to CloseSQLite in finally. A failed open skips the
        /// statements, and an exception stops the remaining ones; both give false.
        /// </summary>
        private bool ClearPhotos(string[] strsqls)
        {
            bool result = true;
            try
            {
                if (strsqls != null && strsqls.Length > 0)
                {
                    SQLiteConnection _conn = null;
                    try
                    {
                        result = SQLiteHelper.OpenSQLite(this.localPhotoDBCopyPath, out _conn);
                        if (result)
                        {
                            foreach (var item in strsqls)
                            {
                                SQLiteHelper.ExceSQLite(_conn, item);
                            }
                        }
                    
                    }
                    catch (Exception ex)
                    {
                        Loger.WriteLine("ClearPhotos two failed: " + ex.StackTrace, LogerLevel.Error);
                        result = false;
                    }
                    finally
                    {
                        SQLiteHelper.CloseSQLite(_conn);
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("ClearPhotos two failed: " + ex.StackTrace, LogerLevel.Error);
                result = false;
            }


            return result;
        }

        private bool ContainAlbum(SqliteHelper sqliteHelper, int albumId)
        {
            // The library id is treated as present without a query.
            if (albumId == PHOTOLIB_ID) return true;

            // Test If Contain Album
            DataTable albumTable = sqliteHelper.ExecuteDataTable(selectAlbumByIdSql,
                new SQLiteParameter("@id", albumId));

            if (albumTable.Rows.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Existence test using selectPhotoByIdSql on the given helper, so it checks whichever
        /// database that helper has open.
        /// </summary>
        private bool ContainPhoto(SqliteHelper sqliteHelper, int id)
        {
            // Test If Contain Photo
            DataTable photoTable = sqliteHelper.ExecuteDataTable(selectPhotoByIdSql,
                new SQLiteParameter("@id", id));

            if (photoTable.Rows.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获得照片列表 - 相册ID。 查询相册里的照片
        /// </summary>
        /// <param name="albumId"></param>
        /// <returns></returns>
        public PhotoInfo5[] GetPhotos(int albumId)
        {
            using (SqliteHelper conn = GetSqliteHelper(true))
            {
                return GetPhotos(albumId, conn);
            }
        }

        /// <summary>
        /// -1 selects library assets. Other ids select the album's photos from the version's link
        /// table, using the 7.x tables for every major other than 5 and 6. A caught FormatException
        /// or SQLiteException gives an empty array, and other exceptions propagate.
        /// </summary>
        public PhotoInfo5[] GetPhotos(int albumId, SqliteHelper sqliteHelper)
        {
            #region 初始化参数

            // 获得Photos
            DataTable photoTable = null;
            try
            {
                if (albumId == PHOTOLIB_ID) // Lib
                {
                    photoTable = sqliteHelper.ExecuteDataTable(selectLibPhotosSql);
                }
                // osVersion
                else if (osVersion.Major == 5)
                {
                    photoTable = sqliteHelper.ExecuteDataTable(selectAlbumPhotos5xSql,
                        new SQLiteParameter("id", albumId));
                }
                else if (osVersion.Major == 6) //6.x
                {
                    photoTable = sqliteHelper.ExecuteDataTable(selectAlbumPhotos6xSql,
                        new SQLiteParameter("id", albumId));
                }
                else // 7.x +
                {
                    photoTable = sqliteHelper.ExecuteDataTable(selectAlbumPhotos7xSql,
                        new SQLiteParameter("id", albumId));
                }
            }
            catch (FormatException e)
            {
                // The assignment never happened when the query threw, so photoTable is still null
                // and the result is empty.
                Loger.WriteLine(string.Format("GetPhoto DateTime Ex:{0}", e), LogerLevel.Warn);
            }
            catch (SQLiteException e)
            {
                Loger.WriteLine(string.Format("GetPhotos SQLiteException Ex:{0}", e), LogerLevel.Warn);
                photoTable = null;
            }

            List<PhotoInfo5> photos = new List<PhotoInfo5>();

            #endregion

            #region -- Parse Data --

            // 获得照片
            if (photoTable != null)
            {
                foreach (DataRow row in photoTable.Rows)
                {
                    PhotoInfo5 photo = ParsePhoto(row);
                    if (photo != null)
                    {
                        photos.Add(photo);
                    }

                }
            }

            #endregion

            return photos.ToArray();
        }

        /// <summary>
        /// 根据AssetType获得照片
        /// </summary>
        /// <returns></returns>
        public PhotoInfo5[] GetPhotos(AssetType assetType)
        {
            // Same flow as GetPhotos(int), but every exception is caught and logged, giving an
            // empty array.
            using (SqliteHelper conn = GetSqliteHelper(true))
            {
                #region 初始化参数

                // 获得Photos
                List<PhotoInfo5> photos = new List<PhotoInfo5>();

                DataTable photoTable = null;
                try
                {
                    // osVersion
                    if (assetType == AssetType.Stream)
                    {
                        // Stream means every saved type except 0, 3 and 256, not an exact match on
                        // the enum value.
                        photoTable = conn.ExecuteDataTable(selectStreamPhotosSql);
                    }
                    else
                    {
                        photoTable = conn.ExecuteDataTable(selectAssetTypedPhotosSql,
                            new SQLiteParameter("saveassettype", (int)assetType));
                    }
                }
                catch (FormatException e)
                {
                    Loger.WriteLine(string.Format("GetPhoto DateTime Ex:{0}", e), LogerLevel.Warn);
                }
                catch (SQLiteException e)
                {
                    Loger.WriteLine(string.Format("GetPhotos SQLiteException Ex:{0}", e), LogerLevel.Warn);
                    photoTable = null;
                }
                catch (Exception ex)
                {
                    Loger.WriteLine("GetPhotos: " + ex.Message, LogerLevel.Error);
                    photoTable = null;
                }

                #endregion

                #region -- Parse Data --

                // 获得照片
                if (photoTable != null)
                {
                    foreach (DataRow row in photoTable.Rows)
                    {
                        PhotoInfo5 photo = ParsePhoto(row);
                        if (photo != null)
                        {
                            photos.Add(photo);
                        }
                    }
                }

                #endregion

                // Closed explicitly before the using block disposes the helper.
                conn.Close();
                return photos.ToArray();
            }
        }

        /// <summary>
        /// Clears the cancel flag first, so an earlier SetCancel(true) does not cut this run short.
        /// </summary>
        public PhotoInfo5[] GetCameraPhotos()
        {
            bCancel = false;
            return GetPhotos(true);
        }

        /// <summary>
        /// Does not clear the flag. If an earlier SetCancel(true) is still in effect, the loop
        /// stops before the first row and an empty array is returned.
        /// </summary>
        public PhotoInfo5[] GetAllPhotos()
        {
            return GetPhotos(false);
        }

        /// <summary>
        /// Returns Z_UUID from the Z_METADATA row with Z_VERSION 1, read from the source database.
        /// </summary>
        public string GetdbRebuildUuid()
        {
            return QuerydbRebuildUuid();
        }

        public int GetPhotoId(string name, string photodir)
        {
            // 比对文件名 - 查询出文件名

            return QueryPhotoIdByPhotoName(name, photodir);
        }

        /// <summary>
        /// A null name or directory is bound as an empty string. Both must match the stored
        /// ZFILENAME and ZDIRECTORY exactly.
        /// </summary>
        int QueryPhotoIdByPhotoName(string photoname, string photodir)
        {
            using (SqliteHelper conn = GetSqliteHelper(true))
            {
                SQLiteParameter[] pars = new SQLiteParameter[] {
                    new SQLiteParameter("@filename", photoname ?? string.Empty),
                    new SQLiteParameter("@directory", photodir ?? string.Empty)
                };
                return conn.ExecuteIntScalar(selectPhotoIdByName, pars);
            }
        }

        string QuerydbRebuildUuid()
        {
            using (SqliteHelper conn = GetSqliteHelper(true))
            {
                return conn.ExecuteStringScalar(selectdbRebuildUuid);
            }
        }

        /// <summary>
        /// The flag is read between rows in GetPhotos(bool), so setting it while that loop runs
        /// stops it at the next row.
        /// </summary>
        public void SetCancel(bool cancel)
        {
            this.bCancel = cancel;
        }

        /// <summary>
        /// Orders by rounded creation date, newest first. A SetCancel(true) during parsing returns
        /// the photos read so far. Any query error is logged and gives an empty array.
        /// </summary>
        private PhotoInfo5[] GetPhotos(bool isCamera)
        {
            using (SqliteHelper conn = GetSqliteHelper(true))
            {
                #region 初始化参数

                // 获得Photos
                List<PhotoInfo5> photos = new List<PhotoInfo5>();

                DataTable photoTable = null;
                try
                {
                    selectPhotosSqlOrderByTime = selectPhotosSql;

                    if (isCamera)
                    {
                        // The camera set is saved types 3, 6, 0 and 1, plus any asset whose
                        // attributes row has an import session id. With isCamera false there is no
                        // where clause and every asset is returned.
                        selectPhotosSqlOrderByTime +=
                            " where [ZGENERICASSET].[ZSAVEDASSETTYPE] = 3 " +
                            "or [ZGENERICASSET].[ZSAVEDASSETTYPE] = 6 " +
                            "or [ZGENERICASSET].[ZSAVEDASSETTYPE] = 0 " +
                            "or [ZGENERICASSET].[ZSAVEDASSETTYPE] = 1 " +
                            "or [ZADDITIONALASSETATTRIBUTES].[ZIMPORTSESSIONID] is not null ";
                    }

                    // Sorts on the alias defined in the select list, which holds the rounded
                    // ZDATECREATED.
                    selectPhotosSqlOrderByTime += " ORDER BY [datecreated] DESC";

                    photoTable = conn.ExecuteDataTable(selectPhotosSqlOrderByTime);
                }
                catch (Exception e)
                {
                    Loger.WriteLine("GetPhotos: " + e.Message, LogerLevel.Error);

                    photoTable = null;
                }

                #endregion

                #region -- Parse Data --

                // 获得照片
                if (photoTable != null)
                {
                    foreach (DataRow row in photoTable.Rows)
                    {
                        if (this.bCancel)
                        {
                            break;
                        }

                        PhotoInfo5 photo = ParsePhoto(row);
                        if (photo != null)
                        {
                            photos.Add(photo);
                        }
                    }
                }

                #endregion

                conn.Close();
                return photos.ToArray();
            }
        }

        public PhotoInfo5 GetPhoto(int id)
        {
            using (SqliteHelper conn = GetSqliteHelper(true))
            {
                return GetPhoto(id, conn);
            }
        }

        public PhotoInfo5 GetPhoto(byte[] id)
        {
            using (SqliteHelper conn = GetSqliteHelper(true))
            {
                return GetPhoto(id, conn);
            }
        }


        /// <summary>
        /// FormatException and SQLiteException from the query are logged as warnings. Any other
        /// error, including one from ParsePhoto, is logged and null is returned. No matching row
        /// also gives null.
        /// </summary>
        public PhotoInfo5 GetPhoto(int id, SqliteHelper sqliteHelper)
        {
            DataTable photoTable = null;
            try
            {
                try
                {
                    photoTable = sqliteHelper.ExecuteDataTable(selectPhotoByIdSql,
                        new SQLiteParameter("@id", id));
                }
                catch (FormatException e)
                {
                    Loger.WriteLine(string.Format("GetPhoto DateTime Ex:{0}", e), LogerLevel.Warn);
                }
                catch (SQLiteException e)
                {
                    Loger.WriteLine(string.Format("GetPhoto SQLiteException Ex:{0}", e), LogerLevel.Warn);
                    photoTable = null;
                }

                if (photoTable != null && photoTable.Rows.Count > 0)
                {
                    DataRow row = photoTable.Rows[0];
                    return ParsePhoto(row);
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("GetPhoto failed: " + ex.Message, LogerLevel.Error);
                return null;
            }
            return null;
        }

        /// <summary>
        /// Same as the int overload, but matches ZUUID against the bytes and traces other errors
        /// instead of logging them.
        /// </summary>
        public PhotoInfo5 GetPhoto(byte[] id, SqliteHelper sqliteHelper)
        {
            try
            {
                DataTable photoTable = null;
                try
                {
                    photoTable = sqliteHelper.ExecuteDataTable(selectPhotoByZUUIDSql,
                        new SQLiteParameter("@id", id));
                }
                catch (FormatException e)
                {
                    Loger.WriteLine(string.Format("GetPhoto DateTime Ex:{0}", e), LogerLevel.Warn);
                }
                catch (SQLiteException e)
                {
                    Loger.WriteLine(string.Format("GetPhoto SQLiteException Ex:{0}", e), LogerLevel.Warn);
                    photoTable = null;
                }

                if (photoTable != null && photoTable.Rows.Count > 0)
                {
                    DataRow row = photoTable.Rows[0];
                    return ParsePhoto(row);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("GetPhoto Ex:" + ex.Message);
            }
            return null;
        }

        #endregion

        #endregion

        #endregion

        #region primary key sql 

        /// <summary>
        /// Returns the first Z_PRIMARYKEY row whose Z_NAME equals name, or null when none exists.
        /// </summary>
        private PrimaryKey GetPrimaryKeyByName(string name, SqliteHelper sqliteHelper)
        {
            DataTable dt = sqliteHelper.ExecuteDataTable(
                selectPrimaryKeyByNameSql,
                new SQLiteParameter("name", name)
            );

            // Parse Data
            if (dt.Rows.Count > 0)
            {
                DataRow row = dt.Rows[0];

                return ParsePrimaryKey(row);
            }
            return null;
        }

        /// <summary>
        /// Writes all four values back by Z_ENT and returns true when at least one row changed.
        /// </summary>
        private bool UpdatePrimaryKey(PrimaryKey primaryKey, SqliteHelper sqliteHelper)
        {
            return sqliteHelper.ExecuteNonQuery(updatePrimaryKeyByIdSql,
                new SQLiteParameter("id", primaryKey.id),
                new SQLiteParameter("name", primaryKey.name),
                new SQLiteParameter("max", primaryKey.max),
                new SQLiteParameter("super", primaryKey.super)
                ) > 0;
        }

        #endregion

        #region -- private method --

        /// <summary>
        /// Uid given to the first new row when neither a library-kind album nor a library asset has
        /// a uid yet.
        /// </summary>
        private readonly Guid LIBPHOTO_STARTUID = new Guid("{00000000-0000-0000-0000-000000000065}");

        /// <summary>
        /// Finds the largest ZUUID among library-kind albums and among library assets, then passes
        /// the chosen bytes to IOSUtils.IncreaseGuid. The asset's uid replaces the album's when no
        /// album uid was found or IOSUtils.CompareGuid(assetUid, albumUid) returns true.
        /// </summary>
        private void CreateLibNewGuid(SqliteHelper sqliteHelper, out Guid uid)
        {
            // Get LIBALBUM guid
            byte[] tmpUid = null;

            // get Max(Uid) Album where kind = 1550, 即Lib Album
            DataTable dt = sqliteHelper.ExecuteDataTable(
                selectMaxUidKindAlbumSql,
                new SQLiteParameter("@kind", (int)AlbumInfo5.AlbumKindTypes.kLibAlbumKindType)
                );
            // The aggregate query returns a row even when no album matches. Its NULL id makes
            // ParseAlbum return null, leaving tmpUid null.
            if (dt != null && dt.Rows.Count > 0)
            {
                AlbumInfo5 album = null;
                DataRow row = dt.Rows[0];

                album = ParseAlbum(row);

                if (album != null)
                {
                    tmpUid = album.UidData;
                }
            }

            // 获得MAX（Uid） -- Lib -- PhotoInfo5
            try
            {
                // Reuses dt; a FormatException here is only logged.
                dt = sqliteHelper.ExecuteDataTable(selectMaxUidLibPhotoSql);

            }
            catch (FormatException e)
            {
                Loger.WriteLine(string.Format("GetPhoto DateTime Ex:{0}", e), LogerLevel.Warn);
            }
            // 查找UID
            if (dt != null && dt.Rows.Count > 0)
            {
                DataRow row = dt.Rows[0];

                PhotoInfo5 cmpPhoto = ParsePhoto(row);

                // 取最大UID作为该UID
                if (cmpPhoto != null)
                {
                    if (tmpUid == null || (tmpUid != null && IOSUtils.CompareGuid(cmpPhoto.UidData, tmpUid)))
                    {
                        tmpUid = cmpPhoto.UidData;
                    }
                }
            }

            // 为空按照起始款UID
            if (tmpUid == null)
            {
                // With an empty library, the first uid is LIBPHOTO_STARTUID itself, not an
                // increment of it.
                uid = LIBPHOTO_STARTUID;

                return;
            }

            // 基于Lib UID > 起始UID设置
            uid = IOSUtils.IncreaseGuid(tmpUid);
        }

        /// <summary>
        /// Returns null only when the id comes back as int.MinValue from SafeGetInt. The local
        /// albumType declared below shadows the field of the same name, so the instance filter is
        /// not touched.
        /// </summary>
        AlbumInfo5 ParseAlbum(DataRow row)
        {
            // id
            int id = IOSUtils.SafeGetInt(row, "id");
            if (id == int.MinValue)
                return null;

            // title
            string title = IOSUtils.SafeGetStr(row, "title");

            // kind
            int kindData = IOSUtils.SafeGetInt(row, "kind");

            // photocount
            int count = IOSUtils.SafeGetInt(row, "photocount");

            // keyphoto
            int keyPhoto = IOSUtils.SafeGetInt(row, "keyphoto");

            byte[] uid = IOSUtils.SafeGetBuffer(row, "uid");

            // 登陆的时候需要正确分类
            AlbumKind albumKind = AlbumKind.Virtual;
            AlbumCategory albumType = AlbumCategory.Library;
            // 1000 gives Camera with Real kind. 15, the library kind value and 1551 give Library
            // with Virtual kind. 2 gives Camera with Virtual kind. Any other value gives None,
            // which GetAlbums drops.
            switch (kindData)
            {
                case 1000: // 
                    albumType = AlbumCategory.Camera;
                    albumKind = AlbumKind.Real;
                    break;
            case 15: // photolib?
            case (int)AlbumInfo5.AlbumKindTypes.kLibAlbumKindType: // checked this is Lib Album
            case 1551:
                    albumType = AlbumCategory.Library;
                    albumKind = AlbumKind.Virtual;
                    break;
                case 2:
                    albumType = AlbumCategory.Camera;
                    albumKind = AlbumKind.Virtual;
                    break;
                default:
                    albumType = AlbumCategory.None;
                    break;
            }


            // A key asset that comes back as int.MinValue becomes PHOTOLIB_ID (-1).
            return new AlbumInfo5(
                id,
                albumType,
                albumKind,
                title,
                count,
                keyPhoto == int.MinValue ? PHOTOLIB_ID : keyPhoto,
                uid);
        }

        /// <summary>
        /// Parse a photo information from a data row.
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        PhotoInfo5 ParsePhoto(DataRow row)
        {
            // Every error in here is logged and turned into null, and the callers skip null rows.
            try
            {
                // id, The artificial primary key
                int id = IOSUtils.SafeGetInt(row, "id");
                if (id == int.MinValue)
                    return null;

                // kind,
                int kind = IOSUtils.SafeGetInt(row, "kind");

                // multidata1
                string dir = IOSUtils.SafeGetStr(row, "dir");

                // multidata
                string fileName = IOSUtils.SafeGetStr(row, "filename");

                // 照片记录为空
                if (string.IsNullOrEmpty(dir) && string.IsNullOrEmpty(fileName))
                {
                    // Skips rows with neither directory nor file name, such as rows just added by
                    // AddPhoto or blanked by DeletePhoto's fallback update.
                    return null;
                }

                // title
                string title = id.ToString();
                // The title is the file name without its extension, or the id as text when only a
                // directory is present. Example: "IMG_0001.JPG" gives "IMG_0001".
                if (!string.IsNullOrEmpty(fileName))
                {
                    title = System.IO.Path.GetFileNameWithoutExtension(fileName);
                }

                // savedassetyle
                int assetType = IOSUtils.SafeGetInt(row, "savedassetype");

                // thumbnailindex
                int thumbIndex = IOSUtils.SafeGetInt(row, "thumbnailindex");

                // duration
                double duration = IOSUtils.SafeGetDouble(row, "duration");

                // size
                long size = IOSUtils.SafeGetLong(row, "size");
                // A size that comes back as long.MinValue counts as 0.
                if (size == long.MinValue)
                    size = 0L;

                // The ZORIGINALFILESIZE may be parsed as a negetive number due to max
                // int value limitation. So here the positive one is restored.
                // e.g. -1: 18446744073709551615
                // e.g. -2: 18446744073709551614

                if (size < 0)
                {
                    // Example: -1 gives x = 0 and size 4294967295, and -2 gives x = 1 and size
                    // 4294967294. When the result is still negative, which happens for sizes below
                    // -4294967296, x itself is used.
                    long x = -1L - size;
                    size = 4294967295L - x;

                    if (size < 0)
                        size = x;
                }

                // datecreated
                object createDateObj = row["datecreated"];
                DateTime createDate;
                if (createDateObj != null && createDateObj != DBNull.Value)
                {
                    // ROUND in the query yields a REAL, so the value unboxes as double and is
                    // truncated to long before IOSUtils.DateTimeFrom2001. NULL gives
                    // DateTime.MinValue.
                    createDate = IOSUtils.DateTimeFrom2001((long)((double)createDateObj));
                }
                else
                {
                    createDate = DateTime.MinValue;
                }

                // datemodifyed
                object modifyDateObj = row["datemodifyed"];
                DateTime modifyDate;
                if (modifyDateObj != null && modifyDateObj != DBNull.Value)
                {
                    modifyDate = IOSUtils.DateTimeFrom2001((long)((double)modifyDateObj));
                }
                else
                {
                    modifyDate = DateTime.MinValue;
                }

                byte[] uidArray = null;
                try
                {
                    uidArray = IOSUtils.SafeGetBuffer(row, "uid");
                }
                catch
                {
                    uidArray = null;
                }
                // Fallback for a uid read as text. Dashes are removed and each pair of hex digits
                // becomes one byte, up to 16 bytes. Example: "0A1B..." gives 0x0A, 0x1B. Fewer
                // than 32 digits leave the remaining bytes zero. An odd digit count makes
                // Substring throw, and the outer catch then rejects the row.
                if (uidArray == null)
                {
                    // 特殊处理
                    uidArray = new byte[16];
                    string uidstr = IOSUtils.SafeGetStr(row, "uid").Replace("-", "");
                    int i = 0;
                    int j = 0;
                    while (i < uidstr.Length)
                    {
                        if (j >= 16)
                        {
                            break;
                        }
                        uidArray[j] = Convert.ToByte(uidstr.Substring(i, 2), 16);
                        i = i + 2;
                        j = j + 1;
                    }
                }

                MediaCategoryType category = MediaCategoryType.Lib;
                PhotoType type = PhotoType.Photo;

                // kind = 1
                if (kind == 1)
                {
                    // Kind 1 starts out as a video. The stream branch below can change this back
                    // to a photo.
                    type = PhotoType.Video;
                }

                // assettype
                switch (assetType)// IOS Enum -- wsAssetType
                {
                    // Saved type 0 is grouped with AssetType.Camera. Every type not listed counts
                    // as stream.
                    case 0:
                    case (int)AssetType.Camera:
                        category = MediaCategoryType.Camera; break;
                    case (int)AssetType.Library:
                        category = MediaCategoryType.Lib; break;
                    default:
                        // Stream items of kind 1 are videos only when their duration is nonzero.
                        // Kind 1 with zero duration becomes a photo.
                        category = MediaCategoryType.Stream;
                        // kind
                        if (kind == 1)
                        {
                            if (duration != 0)
                            {
                                type = PhotoType.Video;
                            }
                            else
                            {
                                type = PhotoType.Photo;
                            }
                        }
                        break;
                }

                // The path joins directory and file name through IOSUtils.PathCombile. The
                // thumbnail index is set by initializer after construction.
                return new PhotoInfo5(
                    id,
                    title,
                    IOSUtils.PathCombile(dir, fileName),
                    uidArray,
                    category,
                    createDate,
                    type,
                    size,
                    duration,
                    modifyDate)
                {
                    thumbnailindex = thumbIndex
                };

            }
            catch (Exception ex)
            {
                Loger.WriteLine("ParsePhoto: " + ex.Message, LogerLevel.Error);
            }

            return null;
        }

        /// <summary>
        /// Copies whatever the SafeGet helpers return for each column. No row is rejected here,
        /// unlike ParseAlbum and ParsePhoto.
        /// </summary>
        PrimaryKey ParsePrimaryKey(DataRow row)
        {
            // id
            int id = IOSUtils.SafeGetInt(row, "id");
            // name
            string name = IOSUtils.SafeGetStr(row, "name");
            // super
            int super = IOSUtils.SafeGetInt(row, "super");

            // max
            int max = IOSUtils.SafeGetInt(row, "max");


            PrimaryKey key = new PrimaryKey()
            {
                id = id,
                max = max,
                name = name,
                super = super
            };

            return key;
        }

        #endregion

        /// <summary>
        /// Returns the copy database path, the one that edits go to.
        /// </summary>
        public string DBPath
        {
            get { return localPhotoDBCopyPath; }
        }

        /// <summary>
        /// Formats 16 bytes as upper-case hex in byte order, grouped 8-4-4-4-12. Null or any length
        /// other than 16 throws before any output is built.
        /// </summary>
        public static string ConvertUid(byte[] uid)
        {
            if (uid == null)
            {
                throw new ArgumentNullException("Buffer UID");
            }
            if (uid.Length != 16)
            {
                throw new ArgumentException("Buffer UID Length must be 16 ");
            }
            char[] chars = new char[uid.Length * 2];
            int i = 0;
            for (int j = 0; j < uid.Length * 2; j += 2)
            {
                byte b = uid[i++];
                // Example: byte 0xAB (171) gives 171 / 16 = 10, which is 'A', and 171 % 16 = 11,
                // which is 'B'.
                chars[j] = GetHexValue(b / 16);
                chars[j + 1] = GetHexValue(b % 16);
            }
            System.Text.StringBuilder sb = new StringBuilder(new string(chars));
            // Dashes are inserted from the highest position down so the earlier positions do not
            // shift. The 32 digits become 36 characters, with dashes after digits 8, 12, 16 and
            // 20.
            sb.Insert(20, '-');
            sb.Insert(16, '-');
            sb.Insert(12, '-');
            sb.Insert(8, '-');
            return sb.ToString();
        }

        /// <summary>
        /// Maps 0 to 9 onto '0' to '9' (0x30 is '0') and 10 to 15 onto 'A' to 'F' (0x41 is 'A').
        /// </summary>
        private static char GetHexValue(int i)
        {
            if (i < 10)
            {
                return (char)(i + 0x30);
            }
            return (char)(i - 10 + 0x41);
        }


    }
}
