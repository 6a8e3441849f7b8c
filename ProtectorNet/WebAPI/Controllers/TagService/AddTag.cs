/*
 * Carries a tag's name and category; public setters let equality change after creation.
 */
using System;
using ProtectorNet.Db;

namespace ProtectorNet.WebAPI.Controllers.TagService
{
    public record AddTag
    {
        public string Name { get; set; }
        public TagCategory Type { get; set; }
    }
}
