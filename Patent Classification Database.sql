create table Classes (ID integer primary key autoincrement, Class text, Subclass text, Title text, Parent integer, IndentLevel integer, Description text);
create table ClassDates (Class text, SubclassesLastModified text, DescriptionsLastModified text);
