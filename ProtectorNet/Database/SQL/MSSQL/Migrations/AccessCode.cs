/*
 * Builds the primary key and foreign keys of the PartitionAccessCode join table inside an EF Core
 * migration, where the column type is only a generic parameter. Since that type is not named in
 * code, lambdas selecting its properties are assembled by reflection from property-name strings
 * and passed to the table builder.
 */
#nullable disable

namespace ProtectorNet.Database.SQL.MSSQL.Migrations;

using System;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;

public partial class AccessCode : Migration
{
    private sealed partial class TableConstraints
    {
        public static readonly TableConstraints Instance = new TableConstraints();

        internal void ConfigurePartitionAccessCode<TColumns>(CreateTableBuilder<TColumns> table)
        {
            // The primary key spans both ids. Restrict means a partition or access code cannot be
            // deleted while a link row still points to it.
            table.PrimaryKey("PK_PartitionAccessCode"
                , KeyOf<TColumns>("AlarmPartitionId", "AlarmAccessCodeId"));
            table.ForeignKey(name: "FK_PartitionAccessCode_AlarmAccessCodes_AlarmAccessCodeId", column: ColumnOf<TColumns>("AlarmAccessCodeId"), principalTable: "AlarmAccessCodes", principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
            table.ForeignKey(name: "FK_PartitionAccessCode_AlarmPartitions_AlarmPartitionId", column: ColumnOf<TColumns>("AlarmPartitionId"), principalTable: "AlarmPartitions", principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        private static Expression<Func<TColumns, object>> ColumnOf<TColumns>(string propertyName)
        {
            // Produces x => x.Prop. A value-type property such as an int id is boxed so the lambda
            // fits Func<TColumns, object>.
            var x = Expression.Parameter(typeof(TColumns), "x");
            Expression body = Expression.Property(x, propertyName);
            if (body.Type.IsValueType)
            {
                body = Expression.Convert(body, typeof(object));
            }

            return Expression.Lambda<Func<TColumns, object>>(body, x);
        }

        private static Expression<Func<TColumns, object>> KeyOf<TColumns>(params string[] propertyNames)
        {
            var x = Expression.Parameter(typeof(TColumns), "x");
            var properties = propertyNames.Select(name => typeof(TColumns).GetProperty(name)).ToArray();
            // Produces x => new TColumns(x.A, x.B), the shape EF reads as a multi-column key.
            // TColumns needs a public constructor taking the properties' types in the given order,
            // as anonymous types have.
            var constructor = typeof(TColumns).GetConstructor(properties.Select(p => p.PropertyType).ToArray());
            var body = Expression.New(
                constructor,
                properties.Select(p => (Expression)Expression.Property(x, p.GetGetMethod())),
                properties.Select(p => (System.Reflection.MemberInfo)p.GetGetMethod()));

            return Expression.Lambda<Func<TColumns, object>>(body, x);
        }
    }
}
