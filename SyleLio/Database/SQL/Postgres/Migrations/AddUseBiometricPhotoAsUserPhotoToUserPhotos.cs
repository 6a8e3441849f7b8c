using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ProtectorNet.Database.SQL.Postgres.Migrations
{
    public partial class AddUseBiometricPhotoAsUserPhotoToUserPhotos : Migration
    {
    }
}
