using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ProtectorNet.Db;

#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations
{
    [DbContext(typeof(MainDatabaseContext))]
    [Migration("20251009135717_AddUseBiometricPhotoAsUserPhotoToUserPhotos")]
    public partial class AddUseBiometricPhotoAsUserPhotoToUserPhotos : Migration
    {
    }
}
