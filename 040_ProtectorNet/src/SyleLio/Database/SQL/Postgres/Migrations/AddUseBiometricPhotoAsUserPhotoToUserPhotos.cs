using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace SyleLio.Database.SQL.Postgres.Migrations
{
    public partial class AddUseBiometricPhotoAsUserPhotoToUserPhotos : Migration
    {
    }
}
